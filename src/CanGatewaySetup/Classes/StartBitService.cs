/*
 * Finds where a named signal sits in a message's bit layout. The four public overloads take the
 * layout either from an OutputMessageViewModel's SignalPositions or as a list, and the signal
 * either as a ConverterSignalViewModel or a CanFdFullSignal. Each one reduces its signal to a byte
 * order flag and a name and hands them to a single private method, which scans the BitWrapper
 * entries and returns a StartBits.
 */
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using CanGatewaySetup.ViewModels;

namespace CanGatewaySetup.Classes
{
    internal class StartBitService
    {
        public StartBits DetermineSignalStartBit(OutputMessageViewModel messageViewModel, ConverterSignalViewModel outboundSignalViewModel)
        {
            bool motorola = outboundSignalViewModel.ByteOrder == ByteOrder.Motorola;
            string signalName = outboundSignalViewModel.Name;
            return DetermineSignalStartBit(messageViewModel.SignalPositions, motorola, signalName);
        }
        
        public StartBits DetermineSignalStartBit(OutputMessageViewModel messageViewModel, CanFdFullSignal canSignal)
        {
            bool motorola = canSignal.ByteOrder == ByteOrder.Motorola;
            string signalName = canSignal.Name;
            return DetermineSignalStartBit(messageViewModel.SignalPositions, motorola, signalName);
        }

        public StartBits DetermineSignalStartBit(List<BitWrapper> signalPositions, ConverterSignalViewModel outboundSignalViewModel)
        {
            bool motorola = outboundSignalViewModel.ByteOrder == ByteOrder.Motorola;
            string signalName = outboundSignalViewModel.Name;
            return DetermineSignalStartBit(signalPositions, motorola, signalName);
        }

        public StartBits DetermineSignalStartBit(List<BitWrapper> signalPositions, CanFdFullSignal canFdFullSignal)
        {
            bool motorola = canFdFullSignal.ByteOrder == ByteOrder.Motorola;
            string signalName = canFdFullSignal.Name;
            return DetermineSignalStartBit(signalPositions, motorola, signalName);
        }

        /// <summary>
        /// Entries match by exact, case-sensitive name. Usable entries leave out those flagged
        /// IsUnusable, while the first CAN bus position comes from all matches, unusable ones
        /// included, in list order.
        /// </summary>
        private StartBits DetermineSignalStartBit(List<BitWrapper> messageSignalPositions, bool motorola, string signalName)
        {
            List<BitWrapper> usable = messageSignalPositions.Where(p => string.Equals(p.Name, signalName) && p.IsUnusable == false).ToList();
            List<BitWrapper> allByName = messageSignalPositions.Where(p => string.Equals(p.Name, signalName)).ToList();

            // When no usable entry has this name, all four values are uint.MaxValue.
            if (!usable.Any())
                return new StartBits(uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue);

            // Motorola results depend on list order: with usable Motorola positions 7, 6, 5 in
            // that order, the second value is 5, the third 7 and the fourth 5.
            if (motorola)
            {
                int firstCanSignalBit = allByName.First().CanBusPosition;
                int firstMotorolaBit = usable.Last().MotorolaPosition;
                int signalStartBitMotorola = usable.First().MotorolaPosition;
                int lastBitMotorola = usable.Last().MotorolaPosition;

                return new StartBits(firstCanSignalBit, firstMotorolaBit, signalStartBitMotorola, lastBitMotorola);
            }
            else
            {
                // Intel results use minima instead of order: with usable entries at CAN positions
                // 12, 13, 14 and Motorola positions 11, 10, 9, the second value is 12 and the
                // third and fourth are both 9.
                int firstCanSignalBit = allByName.First().CanBusPosition;
                int signalStartBit = usable.Min(p => p.CanBusPosition);
                int signalStartBitMotorola = usable.Min(p => p.MotorolaPosition);
                int signalLastBit = usable.Min(p => p.MotorolaPosition);

                return new StartBits(firstCanSignalBit, signalStartBit, signalStartBitMotorola, signalLastBit);
            }
        }
    }
}
