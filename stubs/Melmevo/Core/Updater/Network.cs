// Stand-in for Melmevo.Core.Updater's Network and Product.
using System.Net.NetworkInformation;

namespace Melmevo.Core.Updater
{
    public enum Product
    {
        RsSdk
    }

    public static class Network
    {
        public static bool InternetAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
