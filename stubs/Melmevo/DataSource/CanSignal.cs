// Stand-in for Melmevo.DataSource's CanSignal: a signal whose values live in its DataFrame and DataSignal.
using Melmevo.DataSource.Can;

namespace Melmevo.DataSource
{
    public class CanSignal : ICanSignal
    {
        public DataFrame DataFrame { get; set; } = new DataFrame();

        public DataSignal DataSignal { get; set; } = new DataSignal();

        public string Name
        {
            get => DataSignal.Name;
            set => DataSignal.Name = value;
        }

        public string Group
        {
            get => DataFrame.Name;
            set => DataFrame.Name = value;
        }

        public bool IsExtended
        {
            get => DataFrame.IsExtended;
            set => DataFrame.IsExtended = value;
        }

        public ByteOrder ByteOrder
        {
            get => DataSignal.ByteOrder;
            set => DataSignal.ByteOrder = value;
        }

        public DataFormat DataFormat
        {
            get => DataSignal.DataFormat;
            set => DataSignal.DataFormat = value;
        }

        public double Scale
        {
            get => DataSignal.Scale;
            set => DataSignal.Scale = value;
        }

        public double Offset
        {
            get => DataSignal.Offset;
            set => DataSignal.Offset = value;
        }

        public double Minimum
        {
            get => DataSignal.Minimum;
            set => DataSignal.Minimum = value;
        }

        public double Maximum
        {
            get => DataSignal.Maximum;
            set => DataSignal.Maximum = value;
        }

        public string Units
        {
            get => DataSignal.Units;
            set => DataSignal.Units = value;
        }

        public MultiplexorType MultiplexorType
        {
            get => DataSignal.MultiplexorType;
            set => DataSignal.MultiplexorType = value;
        }

        public uint? Multiplexor
        {
            get => DataSignal.Multiplexor;
            set => DataSignal.Multiplexor = value;
        }

        public bool IsEncrypted { get; set; }

        public byte[] EncryptedData { get; set; }
    }
}
