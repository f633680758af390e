/*
 * Snapshots an OutputSignalViewModel for conversion. Create copies the signal's id, source signal,
 * source and output converted view models, and modified and padded flags into read-only
 * properties, along with the supplied bit positions. Unlike the other messages, it does not derive
 * from MessageBase and has no sender.
 */
namespace CanGatewaySetup.Messages
{
    using Classes;
    using System.Collections.Generic;
    using ViewModels;

    public class ConvertSignalMessage
    {
        private ConvertSignalMessage(long id, CanFdFullSignal signal, ConverterSignalViewModel sourceSignalViewModel, ConverterSignalViewModel outputSignalViewModel, List<BitWrapper> bitPositions, bool isModified, bool isPadded)
        {
            Id = id;
            Signal = signal;
            SourceSignalViewModel = sourceSignalViewModel;
            OutputSignalViewModel = outputSignalViewModel;
            BitPositions = bitPositions;
            IsModified = isModified;
            IsPadded = isPadded;
        }

        public ConverterSignalViewModel SourceSignalViewModel { get; }

        public ConverterSignalViewModel OutputSignalViewModel { get; }

        public List<BitWrapper> BitPositions { get; }

        public bool IsModified { get; }

        public bool IsPadded { get; }

        public CanFdFullSignal Signal { get; }

        public long Id { get; }

        /// <summary>
        /// signal must be non-null. The bitPositions list is stored as the same reference the
        /// caller passed.
        /// </summary>
        public static ConvertSignalMessage Create(OutputSignalViewModel signal, List<BitWrapper> bitPositions)
        {
            return new ConvertSignalMessage(signal.Id, signal.SourceSignal, signal.SourceConvertedSignal, signal.OutputConvertedSignal, bitPositions, signal.IsModified, signal.IsPadded);
        }
    }
}
