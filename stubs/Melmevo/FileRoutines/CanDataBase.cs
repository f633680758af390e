// Stand-in for Melmevo.FileRoutines' CanDataBase: the older DBC load/save of CanFullSignals, over the CAN FD reader and writer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
using Melmevo.DataSource.CanFd;
using Melmevo.DataSource.CanFd.Interfaces;
using Melmevo.FileRoutines.Can_Fd_Files;

namespace Melmevo.FileRoutines
{
    public static class CanDataBase
    {
        public static event EventHandler<LoadCompleteEventArgs> LoadComplete;

        public static void Load(string filename)
        {
            var signals = new List<CanFullSignal>();
            foreach (var message in new CanFdDbcFileReader(filename).Load().Messages)
            {
                var frame = new DataFrame { Name = message.MessageName, Identifier = message.MessageId, IsExtended = message.IsExtended, DataLengthCode = message.MessageSize };
                foreach (var signal in message.Signals)
                {
                    signals.Add(new CanFullSignal(frame, new DataSignal
                    {
                        Name = signal.SignalName,
                        StartBit = LeastSignificantBit(signal),
                        OriginalStartBit = signal.StartBit,
                        Length = signal.SignalSize,
                        ByteOrder = signal.ByteOrder,
                        DataFormat = signal.ValueType,
                        Scale = signal.Factor,
                        Offset = signal.Offset,
                        Minimum = signal.Minimum,
                        Maximum = signal.Maximum,
                        Units = signal.Unit,
                        MultiplexorType = signal.MultiplexerIndicator.Contains("M") ? MultiplexorType.Multiplexor
                            : signal.MultiplexerIndicator.Contains("m") ? MultiplexorType.MultiplexedSignal : MultiplexorType.Regular,
                        Multiplexor = signal.MultiplexerSwitchValue
                    }));
                }
            }
            LoadComplete?.Invoke(null, new LoadCompleteEventArgs(signals, new FileInfo(filename)));
        }

        public static void SaveDbc(Collection<CanFullSignal> signals, string filename, bool overwrite)
        {
            if (overwrite || !File.Exists(filename))
            {
                new CanFdDbcFileWriter(ToCanFdFile(signals)).Save(filename);
            }
        }

        public static string SaveDbc(Collection<CanFullSignal> signals, MemoryStream memoryStream, bool overwrite)
        {
            return new CanFdDbcFileWriter(ToCanFdFile(signals)).Save(memoryStream);
        }

        private static uint LeastSignificantBit(ICanFdSignal signal)
        {
            var bit = signal.StartBit;
            for (var i = 1; signal.ByteOrder == ByteOrder.Motorola && i < signal.SignalSize; i++)
            {
                bit = bit % 8 == 0 ? bit + 15 : bit - 1;
            }
            return bit;
        }

        private static ICanFdFile ToCanFdFile(Collection<CanFullSignal> signals)
        {
            var file = new CanFdFile();
            foreach (var group in signals.GroupBy(s => s.DataFrame.Identifier))
            {
                var frame = group.First().DataFrame;
                var message = CanFdMessage.Create(frame.Identifier, frame.IsExtended, frame.Name, group.Select(s =>
                {
                    var signal = CanFdSignal.Create(s.Name, s.DataSignal.OriginalStartBit, s.DataSignal.Length, s.ByteOrder, s.DataFormat,
                        s.Scale, s.Offset, s.Minimum, s.Maximum, s.Units, null);
                    signal.MultiplexerIndicator = s.MultiplexorType == MultiplexorType.Multiplexor ? "M"
                        : s.MultiplexorType == MultiplexorType.MultiplexedSignal ? $"m{s.Multiplexor}" : " ";
                    signal.MultiplexerSwitchValue = s.Multiplexor ?? 0;
                    return (ICanFdSignal)signal;
                }).ToArray());
                message.MessageSize = frame.DataLengthCode;
                file.Messages.Add(message);
            }
            file.IsCanFd = file.Messages.Any(m => m.MessageSize > 8);
            return file;
        }

        public class LoadCompleteEventArgs : EventArgs
        {
            public LoadCompleteEventArgs(List<CanFullSignal> canSignals, FileInfo theFile)
            {
                CanSignals = canSignals;
                TheFile = theFile;
            }

            public List<CanFullSignal> CanSignals { get; }

            public FileInfo TheFile { get; }
        }
    }
}
