// Stand-in for Melmevo.CanPackage's model: a vehicle CAN database of manufacturers, their models and model signals.
using System.Collections.Generic;
using Melmevo.DataSource.Can;

namespace Melmevo.CanPackage
{
    public enum BaudRate
    {
        _125 = 125,
        _250 = 250,
        _500 = 500,
        _1000 = 1000
    }

    public class PackageData
    {
        public int FileFormatVersion { get; set; }
        public ushort Version { get; set; }
        public List<Manufacturer> Manufacturers { get; set; } = new List<Manufacturer>();
    }

    public class Manufacturer
    {
        public string Name { get; set; }
        public List<Model> Models { get; set; } = new List<Model>();
    }

    public class Model
    {
        public string Name { get; set; }
        public BaudRate BaudRate { get; set; } = BaudRate._500;
        public bool Termination { get; set; }
        public List<Signal> Signals { get; set; } = new List<Signal>();
    }

    public class Signal
    {
        public string Type { get; set; }
        public DataFrame DataFrame { get; set; }
        public DataSignal DataSignal { get; set; }
        public byte[] EncryptedData { get; set; }
    }
}
