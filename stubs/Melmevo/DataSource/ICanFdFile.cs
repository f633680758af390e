// Stand-in for Melmevo.DataSource.CanFd.Interfaces: the content of a DBC file (CAN or CAN FD).
using System.Collections.Generic;

namespace Melmevo.DataSource.CanFd.Interfaces
{
    public interface ICanFdFile
    {
        bool IsCanFd { get; set; }

        IList<ICanFdMessage> Messages { get; }
    }

    public interface ICanFdMessage
    {
        uint MessageId { get; }

        bool IsExtended { get; }

        string MessageName { get; }

        uint MessageSize { get; set; }

        IList<ICanFdSignal> Signals { get; }
    }

    public interface ICanFdSignal
    {
        string SignalName { get; }

        uint StartBit { get; }

        uint SignalSize { get; }

        ByteOrder ByteOrder { get; }

        DataFormat ValueType { get; }

        double Factor { get; }

        double Offset { get; }

        double Minimum { get; }

        double Maximum { get; }

        string Unit { get; }

        string[] Receivers { get; }

        string MultiplexerIndicator { get; set; }

        uint MultiplexerSwitchValue { get; set; }
    }
}
