// Stand-in for Melmevo.Core.Updater's CheckForUpdates: the maker's update server can't be reached, so no network
// call is made and every result says there is nothing to do, with the reason as its error.
using System.Reflection;
using System.Threading.Tasks;

namespace Melmevo.Core.Updater
{
    public class CheckForUpdates
    {
        private readonly Product product;
        private readonly Assembly assembly;
        private readonly string title;

        public CheckForUpdates(Product product, Assembly assembly, string title)
        {
            this.product = product;
            this.assembly = assembly;
            this.title = title;
        }

        public static Task<Result> VehicleEcuDatabase(int fileFormat, ushort version, string folder)
        {
            return Task.FromResult(Result.NoServer($"Vehicle database {fileFormat}.{version} in {folder}"));
        }

        public Task<Result> GetAsync()
        {
            return Task.FromResult(Result.NoServer($"{title ?? product.ToString()} {assembly?.GetName().Version}"));
        }
    }
}
