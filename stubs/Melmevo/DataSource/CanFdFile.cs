// Stand-in for Melmevo.DataSource.CanFd's CanFdFile, CanFdMessage and CanFdSignal: plain DBC content.
using System.Collections.Generic;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.DataSource.CanFd
{
    public class CanFdFile : ICanFdFile
    {
        public bool IsCanFd { get; set; }

        public IList<ICanFdMessage> Messages { get; } = new List<ICanFdMessage>();
    }

    public class CanFdMessage : ICanFdMessage
    {
        public uint MessageId { get; private set; }

        public bool IsExtended { get; private set; }

        public string MessageName { get; private set; }

        public uint MessageSize { get; set; } = 8;

        public IList<ICanFdSignal> Signals { get; private set; }

        public static CanFdMessage Create(uint messageId, bool isExtended, string messageName, ICanFdSignal[] signals)
        {
            return new CanFdMessage
            {
                MessageId = messageId,
                IsExtended = isExtended,
                MessageName = messageName,
                Signals = new List<ICanFdSignal>(signals)
            };
        }
    }

    public class CanFdSignal : ICanFdSignal
    {
        public string SignalName { get; private set; }

        public uint StartBit { get; private set; }

        public uint SignalSize { get; private set; }

        public ByteOrder ByteOrder { get; private set; }

        public DataFormat ValueType { get; internal set; }

        public double Factor { get; private set; }

        public double Offset { get; private set; }

        public double Minimum { get; private set; }

        public double Maximum { get; private set; }

        public string Unit { get; private set; }

        public string[] Receivers { get; private set; }

        public string MultiplexerIndicator { get; set; } = " ";

        public uint MultiplexerSwitchValue { get; set; }

        public static CanFdSignal Create(string signalName, uint startBit, uint signalSize, ByteOrder byteOrder, DataFormat valueType,
            double factor, double offset, double minimum, double maximum, string unit, string[] receivers)
        {
            return new CanFdSignal
            {
                SignalName = signalName,
                StartBit = startBit,
                SignalSize = signalSize,
                ByteOrder = byteOrder,
                ValueType = valueType,
                Factor = factor,
                Offset = offset,
                Minimum = minimum,
                Maximum = maximum,
                Unit = unit ?? string.Empty,
                Receivers = receivers ?? new string[0]
            };
        }
    }
}
