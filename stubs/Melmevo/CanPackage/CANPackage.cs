// Stand-in for Melmevo.CanPackage's CANPackage: the maker's encrypted package format can't be had, so this reads the
// replacement's own plain JSON package (a PackageData object). A package it can't read loads as an empty database.
using System.IO;
using Newtonsoft.Json;

namespace Melmevo.CanPackage
{
    public static class CANPackage
    {
        public static PackageData Load(string path)
        {
            try
            {
                return JsonConvert.DeserializeObject<PackageData>(File.ReadAllText(path)) ?? new PackageData();
            }
            catch (JsonException)
            {
                return new PackageData();
            }
        }
    }
}
