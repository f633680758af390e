// Stand-in for Melmevo.DataSource.Can's DataSignal: a signal of a DataFrame as the signal editor edits it.
namespace Melmevo.DataSource.Can
{
    public class DataSignal
    {
        public string Name { get; set; }

        public uint StartBit { get; set; }

        public uint OriginalStartBit { get; set; }

        public uint Length { get; set; }

        public ByteOrder ByteOrder { get; set; }

        public DataFormat DataFormat { get; set; }

        public double Scale { get; set; } = 1;

        public double Offset { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public string Units { get; set; } = string.Empty;

        public MultiplexorType MultiplexorType { get; set; }

        public uint? Multiplexor { get; set; }

        internal DataSignal Copy() => (DataSignal)MemberwiseClone();
    }
}
