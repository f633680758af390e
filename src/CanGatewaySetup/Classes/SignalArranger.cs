using CanGatewaySetup.Enums;
using CanGatewaySetup.ViewModels;
using Melmevo.DataSource;
using System;
using System.Linq;
using System.Collections.Generic;

namespace CanGatewaySetup.Classes
{
    internal class SignalArranger
    {
        private readonly uint defaultSize;

        public SignalArranger(MessageSize messageSizeInBits)
        {
            // This is stored as a bit count. It bounds the free-position search in both arrangers
            // and sizes blank messages, while ArrangeSignals sizes each message from the bus mode.
            this.defaultSize = (uint)messageSizeInBits;
        }

        /// <summary>
        /// This will create our blank message for setting up the signal assignments.
        /// </summary>
        /// <param name="requiredSize">(Optional) If the length is known in advance you can pass it in (512)</param>
        /// <returns>Returns a list of blank messages.</returns>
        private List<BitWrapper> CreateMessage(uint? requiredSize = null)
        {
            uint inboundMessageSize = requiredSize ?? this.defaultSize;

            List<BitWrapper> message = new List<BitWrapper>();
            int canBusPosition = 0;
            //We start at 7 and work down to 0
            for (int i = 0; i <= inboundMessageSize - Constants.BitsInByte; i += Constants.BitsInByte)
            {
                for (int j = 7; j >= 0; j--)
                {
                    // Each byte is listed from Motorola bit 7 down to 0, so CAN position 0 is
                    // Motorola 7 and position 7 is Motorola 0. A 64-bit size gives 64 entries, and
                    // bits short of a full byte are dropped.
                    message.Add(BitWrapper.Create(i + j, canBusPosition, string.Empty));
                    canBusPosition++;
                }
            }

            return message;
        }

        
        /// <summary>
        /// This function will take a motorola start bit (and length?) and return a canbus start bit.
        /// </summary>
        [Obsolete]
        public int MotorolaToCanBusPosition(int motorolaStartBit, int signalLength)
        {
            List<BitWrapper> bits = this.CreateMessage(Constants.MaximumFdMessageLength);
            int index = bits.FindIndex(b => b.MotorolaPosition == motorolaStartBit);
            // Motorola 11 is fifth in byte 1 (15, 14, 13, 12, 11), giving CAN position 12. A start
            // bit beyond the FD maximum gives index -1, and the indexer throws.
            return bits[index].CanBusPosition;
        }

        /// <summary>
        /// This function will arrange a single signal view model within a message.
        /// </summary>
        public List<BitWrapper> PlaceSignal(ConverterSignalViewModel converterSignalViewModel)
        {
            // A missing start bit becomes 0, so this signal is always pinned. Id 1 and sort order
            // 0 are fixed.
            return this.PlaceSignal(ArrangeSignal.Create((int)converterSignalViewModel.StartBit.GetValueOrDefault(), (int)converterSignalViewModel.Length, converterSignalViewModel.ByteOrder, converterSignalViewModel.Name, 1, 0, true));
        }

        /// <summary>
        /// This function will arrange a CAN FD signal view model within a message.
        /// </summary>
        public List<BitWrapper> PlaceSignal(CanFdFullSignal canFdFullSignal, bool isConversion)
        {
            return PlaceSignal(ArrangeSignal.Create((int)canFdFullSignal.StartBit, (int)canFdFullSignal.Length, canFdFullSignal.ByteOrder, canFdFullSignal.Name, 1, 0, isConversion));
        }

        /// <summary>
        /// This function is used to place a CAN FD signal which is specified during "BypassSignalLayout"
        /// </summary>
        public (List<BitWrapper> bits, ArrangeSignal arrangeSignal) PlaceSignal(CanFdFullSignal canFdFullSignal)
        {
            (var bytesSpanned, var signalLayout) = BytesSpanned(canFdFullSignal);
            ArrangeSignal arrangeSignal = ArrangeSignal.Create((int)canFdFullSignal.StartBit, (int)canFdFullSignal.Length, canFdFullSignal.ByteOrder, canFdFullSignal.Name, 1, 0, false);

            List<BitWrapper> bits = PlaceSignal(arrangeSignal);
            // Span data is attached after placement, so this placement runs on start, length and
            // order alone. The data is returned for the caller.
            arrangeSignal.SpansBytes = bytesSpanned;
            arrangeSignal.SignalLayout = signalLayout;

            // The free rest of the spanned bytes is blocked in the returned bits.
            MarkBytesAsNotUseable(ref bits, arrangeSignal.SpansBytes);
            return (bits, arrangeSignal);
        }

        /// <summary>
        /// This function will arrange our Bit's inside of a blank message.
        /// </summary>
        /// <param name="arrangeSignal">The signal to arrange</param>
        private List<BitWrapper> PlaceSignal(ArrangeSignal arrangeSignal)
        {
            List<ArrangeSignal> signals = new List<ArrangeSignal>() { arrangeSignal };
            // The message id only tags the result tuples and is discarded here.
            var (message, _, _) = ArrangeSignals(signals, 256);
            // When nothing was placed, no message is added and FirstOrDefault yields a default
            // tuple with null bits. A blank message of the default size is returned instead.
            return message.FirstOrDefault().Item2 ?? this.CreateMessage();
        }

        /// <summary>
        /// This function will arrange all the bits and output all signals which wont fit into a message.
        /// </summary>
        public (List<(uint messageId, List<BitWrapper> bits)> message, List<long> canCollisions, List<ArrangeSignal> outputOverFlowingBits) ArrangeSignals(List<OutputSignalViewModel> signalsInMessage, uint messageId)
        {
            List<ArrangeSignal> bitsToArrange = signalsInMessage.Select(s =>
            {
                // Only pinned outputs keep a start bit. All others are placed freely by sort order
                // and length.
                int? overridenStart = s.IsPinned ? (int?)s.OutputConvertedSignal.StartBit : null;
                uint length = s.OutputConvertedSignal?.Length ?? s.SourceSignal.Length;
                ByteOrder byteOrder = s.OutputConvertedSignal?.ByteOrder ?? s.SourceSignal.ByteOrder;
                string name = s.OutputConvertedSignal?.Name ?? s.SourceSignal.Name;
                long id = s.Id;
                int sortOrder = s.SortOrder;
                bool isModified = s.IsModified;

                ArrangeSignal arrangeSignal = ArrangeSignal.Create(overridenStart, (int)length, byteOrder, name, id, sortOrder, isModified);

                (List<int> bytesSpanned, List<BitWrapper> signalLayout) = BytesSpanned(s.SourceSignal);
                // Span and layout come from the source signal's start, length and order, even when
                // a converted signal overrides them.
                arrangeSignal.SpansBytes = bytesSpanned;
                arrangeSignal.SignalLayout = signalLayout;

                // An 8-bit Intel signal at start bit 4 covers bits 4-11 and spans bytes 0 and 1.
                // Two bytes exceeds ceil(8/8) = 1, so it spans more bytes.
                bool spansMoreBytes = arrangeSignal.SpansBytes.Count > (int)Math.Ceiling((decimal)arrangeSignal.Length / Constants.BitsInByte);
                s.IsPadded = spansMoreBytes && byteOrder == ByteOrder.Intel;
                // Bypass is honoured only for signals that spill into an extra byte.
                arrangeSignal.BypassSignalLayout = s.BypassSignalLayout & spansMoreBytes;
                return arrangeSignal;
            }).ToList();

            return ArrangeSignals(bitsToArrange, messageId);
        }

        /// <summary>
        /// This function will arrange all the bits and output all signals which wont fit into a message.
        /// </summary>
        private (List<(uint, List<BitWrapper>)> message, List<long> canCollisions, List<ArrangeSignal> outputOverFlowingBits) ArrangeSignals(List<ArrangeSignal> signalsToArrange, uint messageId)
        {
            bool noProgress = false;
            List<ArrangeSignal> previousUnplacedSignals = new List<ArrangeSignal>();

            List<(uint, List<BitWrapper>)> message = new List<(uint, List<BitWrapper>)>();
            List<long> canCollisions = new List<long>();
            List<ArrangeSignal> unplacedSignals;
            do
            {
                // The size is reread for every message. Anything but true selects the classic CAN
                // size.
                MessageSize inboundMessageSize = IocProvider.Instance.InboundBusViewModel.CanFdMode == true ? MessageSize.CanFd : MessageSize.Can;
                var (arrangedBits, newCollisions) = this.ArrangeSignals(ref signalsToArrange, inboundMessageSize);
                canCollisions.AddRange(newCollisions);

                if (arrangedBits != null)
                {
                    if (!arrangedBits.All(r => string.IsNullOrEmpty(r.Name)))
                    {
                        message.Add((messageId, arrangedBits)); //If all the message is empty then we shouldn't add it.
                    }
                }

                // Success is overwritten on every attempt, so this picks up the signals that
                // failed in this message.
                unplacedSignals = signalsToArrange.Where(s => s.Success == false).ToList();

                if (unplacedSignals.Any())
                {
                    if (!previousUnplacedSignals.Any())
                    {
                        previousUnplacedSignals = unplacedSignals;
                    }
                    else
                    {
                        // Progress means at least one signal left over last round was placed this
                        // round. If every previous leftover is still unplaced, another empty
                        // message would not help.
                        noProgress = !previousUnplacedSignals.Except(unplacedSignals).Any();

                        if (noProgress)
                        {
                            //Try again with a null start bit.
                            if (unplacedSignals.All(s => s.Start.HasValue))
                            {
                                // When every leftover has a fixed start bit, the starts are
                                // cleared once and the signals are retried as free signals. A
                                // second stall stops the loop, because the leftovers then have no
                                // starts.
                                for (int i = 0; i < unplacedSignals.Count; i++)
                                {
                                    unplacedSignals[i].Start = null;
                                }

                                noProgress = false;
                            }
                        }
                        else
                        {
                            previousUnplacedSignals = unplacedSignals;
                        }
                    }
                }
                // Only the leftovers move on to the next message, under the same id.
                signalsToArrange = unplacedSignals;
            }
            while (signalsToArrange.Any() && !noProgress);

            return (message, canCollisions, unplacedSignals);
        }

        /// <summary>
        /// This function will arrange our Bit's inside of a blank message.
        /// </summary>
        /// <param name="signals">The signal to arrange</param>
        private (List<BitWrapper> message, List<long> canCollisions) ArrangeSignals(ref List<ArrangeSignal> signals, MessageSize inboundMessageSize = MessageSize.Can)
        {
            List<BitWrapper> message = this.CreateMessage((uint)inboundMessageSize);

            //We order our signals to arrange by length (Sorted in descending order)
            ArrangeSignal[] pinnedSignals = signals.Where(s => s.Start.HasValue).OrderByDescending(s => s.Length).ToArray();
            //Then we sort our remaining signals by ascending sort order and then by descending signal length
            ArrangeSignal[] orderedSignalsBySortOrder = signals.Except(pinnedSignals).Where(s => s.SortOrder >= 0).OrderBy(s => s.SortOrder).ThenByDescending(s => s.Length).ToArray();
            //Then we sort our signals which havent been order because they didn't have a sort order specified.
            ArrangeSignal[] nonPinnedSignals = signals.Except(pinnedSignals).Except(orderedSignalsBySortOrder).OrderByDescending(s => s.Length).ToArray();

            //We then arrange our signals with start bits first
            for (int i = 0; i < pinnedSignals.Length; i++)
            {
                // Pinned signals go first so free signals cannot take their fixed positions. They
                // are placed with isPinned, so two of them may share bits.
                this.PositionSignalInMessage(ref message, ref pinnedSignals[i], true);
            }
            // Collisions are measured after the pinned pass only, since that is the pass that may
            // overlap bits.
            List<long> canCollisions = this.MarkCollisions(message);
            
            //First we sort only by the sort order
            for (int i = 0; i < orderedSignalsBySortOrder.Length; i++)
            {
                this.PositionSignalInMessage(ref message, ref orderedSignalsBySortOrder[i],false);
            }

            //And then we start placing anything that is left.
            for (int i = 0; i < nonPinnedSignals.Length; i++)
            {
                this.PositionSignalInMessage(ref message, ref nonPinnedSignals[i],false);
            }

            return (message, canCollisions);
        }

        /// <summary>
        /// This function will organise each signal from ID "id" out.
        /// </summary>
        /// <param name="message">Reference</param>
        /// <param name="arrangeSignal">Reference</param>
        /// <param name="isPinned">Is this signal a pinned start bit?</param>
        private void PositionSignalInMessage(ref List<BitWrapper> message, ref ArrangeSignal arrangeSignal, bool isPinned = false)
        {
            bool success;
            if (arrangeSignal.ByteOrder != ByteOrder.Motorola)
            {
                (success, message) = this.ArrangeIntel(message, arrangeSignal, isPinned);
            }
            else
            {
                (success, message) = this.ArrangeMotorola(message, arrangeSignal, isPinned);
            }
            
            arrangeSignal.Success = success;
        }

        /// <summary>
        /// This function will organise each signal from Position "from" out.
        /// </summary>
        /// <param name="positionedSignals">Message</param>
        /// <param name="arrangeSignal">The signal to arrange</param>
        /// <param name="isPinned">Is this signal a pinned start bit?</param>
        private (bool success, List<BitWrapper> message) ArrangeMotorola(List<BitWrapper> positionedSignals, ArrangeSignal arrangeSignal, bool isPinned = false)
        {
            bool foundGap = false;
            int motorolaStartBitPosition = arrangeSignal.Start.GetValueOrDefault();
            //If start as not null use that value
            if (arrangeSignal.Start.HasValue)
            {
                //Adjust the start bit to be relevant to its canbus position
                //E.g 11 would be the canbus position of the SG [3/11] for length 8
                BitWrapper startBit = positionedSignals.FirstOrDefault(b => b.MotorolaPosition == motorolaStartBitPosition);
                int startBitIndex = positionedSignals.IndexOf(startBit);
                // The start bit is the last CAN index of the run, and the signal extends toward
                // lower indices. Motorola 11 sits at CAN index 12, so length 8 covers indices 5 to
                // 12. A start bit not in the message gives index -1, and the signal is not placed.
                motorolaStartBitPosition = startBitIndex - (arrangeSignal.Length - 1);

                //Is this position valid?
                if (motorolaStartBitPosition > -1)
                {
                    // At this point we need to determine if we can place the signal with pinning a start bit
                    // We dont desire overwrites
                    // Therefore we confirm all are null before starting to place.
                    List<BitWrapper> startBits = positionedSignals.Skip(motorolaStartBitPosition).Take(arrangeSignal.Length).ToList();
                    // A pinned signal may overlap bits already in use. A non-pinned one with an
                    // explicit start needs every bit's Name empty. In both cases the whole run
                    // must lie inside the message.
                    foundGap = (isPinned || startBits.All(s => string.IsNullOrEmpty(s.Name)) ? startBits.Count == arrangeSignal.Length : false);
                }
            }
            else
            {
                //If start bit is not specified we keep incrementing the position until its placed or we exceed the number of bits
                while (motorolaStartBitPosition + arrangeSignal.Length <= defaultSize && !foundGap)
                {
                    // Free Motorola signals scan CAN indices upward and occupy consecutive
                    // indices. A run therefore crosses from a byte's Motorola bit 0 into the next
                    // byte's bit 7.
                    foundGap = this.FindGap(positionedSignals, motorolaStartBitPosition, arrangeSignal.Length, false);
                    //We havent found it so increment the position.
                    if (!foundGap)
                    {
                        motorolaStartBitPosition++;
                    }
                }
            }

            if (foundGap)
            {
                for (int j = 0; j < arrangeSignal.Length; j++)
                {
                    BitWrapper bit = positionedSignals[motorolaStartBitPosition + j];
                    this.SetBitUser(ref bit, arrangeSignal.Name, arrangeSignal.Id, isPinned);
                    positionedSignals[motorolaStartBitPosition + j] = bit;
                }
            }
            return (foundGap, positionedSignals);
        }

        private void SetBitUser(ref BitWrapper bitWrapper, string name, long id, bool isPinned)
        {
            if (isPinned)
            {
                // An empty first name or zero first id is a placeholder and is dropped on first
                // pinned use, so a single owner leaves exactly one entry. Every further pinned
                // owner appends, and that is what MarkCollisions counts.
                if (string.IsNullOrEmpty(bitWrapper.Names[0]))
                {
                    bitWrapper.Names.RemoveAt(0);
                }
                bitWrapper.Names.Add(name);

                if (bitWrapper.Ids[0] == 0)
                {
                    bitWrapper.Ids.RemoveAt(0);
                }
                bitWrapper.Ids.Add(id);

                bitWrapper.IsUsed = true;
            }
            else
            {
                // Free placement replaces Name and Id instead of appending, so it never adds a
                // collision entry.
                bitWrapper.Name = name;
                bitWrapper.Id = id;
                bitWrapper.IsUsed = true;
            }
        }

        /// <summary>
        /// This function will determine if the Bits are null at from+size.
        /// </summary>
        /// <param name="positionedSignals">Message</param>
        /// <param name="from">Starting position</param>
        /// <param name="size">Length</param>
        /// <param name="isPinned">Is this signal a pinned start bit?</param>
        private bool FindGap(List<BitWrapper> positionedSignals, int from, int size, bool isPinned)
        {
            List<BitWrapper> startBits = positionedSignals.Skip(from).Take(size).ToList();

            // A run past the end comes back short, and a zero size gives an empty run, so neither
            // fits.
            if (!startBits.Any() || startBits.Count != size)
            {
                return false;
            }

            if (!isPinned)
            {
                // Free placement needs every bit unused and not blocked as padding. Pinned
                // placement accepts occupied bits.
                return startBits.All(b => !b.IsUsed && !b.IsUnusable);
            }

            return true;
        }

        /// <summary>
        /// Calculates the amount of bits required to include the entire data type length
        /// </summary>
        /// <param name="arrangeSignal">The signal to arrange</param>
        private static (int bits, bool requiresPadding) CalculateBitsRequired(ArrangeSignal arrangeSignal)
        {
            // If it is a Moto signal then we arrange it in its length (DBC layout shows as Bit Position of First Bit -> Length)
            if (arrangeSignal.ByteOrder == ByteOrder.Motorola)
            {
                return (arrangeSignal.Length, false);
            }
            else
            {
                // If the calculated length for Intel fits into bytes IE. 16 length = 16 bits. If it does not then we have to consider if we have exceeded. (35 length = 40 bits!)
                var messageBytesRequired = (int)Math.Ceiling((decimal)arrangeSignal.Length / Constants.BitsInByte);
                var bytesSpanned = arrangeSignal.SpansBytes.Count;
                // Padding is skipped for single bits, for bypassed signals, when nothing is
                // spanned, and when the length exactly fills the spanned bytes.
                bool requiresPadding = bytesSpanned != 0 &&
                                       arrangeSignal.Length != 1 &&
                                       !arrangeSignal.BypassSignalLayout &&
                                       !((arrangeSignal.ByteOrder == ByteOrder.Intel && arrangeSignal.Length == bytesSpanned * Constants.BitsInByte) ||
                                       (bytesSpanned == messageBytesRequired && arrangeSignal.Length % Constants.BitsInByte == 0));

                // A padded signal reserves whole bytes. 8 bits spanning 2 bytes reserves 16 bits,
                // and 12 bits spanning 2 bytes also reserves 16.
                return (requiresPadding ? Math.Max(messageBytesRequired, bytesSpanned) * Constants.BitsInByte : arrangeSignal.Length, requiresPadding);
            }
        }

        /// <summary>
        /// This function will organise each signal from Position "from" out.
        /// </summary>
        /// <param name="positionedSignals">Message</param>
        /// <param name="arrangeSignal">The signal to arrange</param>
        /// <param name="isPinned">Is this signal a pinned start bit?</param>
        private (bool success, List<BitWrapper> message) ArrangeIntel(List<BitWrapper> positionedSignals, ArrangeSignal arrangeSignal, bool isPinned = false)
        {
            // Sorting by MotorolaPosition makes the list index equal the Intel bit number.
            // Position 0 is then bit 0 of byte 0, and a run of indices walks upward through the
            // bytes.
            List<BitWrapper> message = positionedSignals.OrderBy(s => s.MotorolaPosition).ToList();
            bool foundGap = false;

            var (bits, requiresPadding) = CalculateBitsRequired(arrangeSignal);
            // Without a start, the scan begins at bit 0 and moves up one bit at a time.
            int position = arrangeSignal.Start ?? 0;

            if (arrangeSignal.Start is int)
            {
                foundGap = FindGap(message, position, bits, isPinned);
            }
            else
            {
                // The scan bound comes from the constructor size, not from the size of the message
                // passed in.
                while (position + bits <= defaultSize && !foundGap)
                {
                    foundGap = FindGap(message, position, bits, isPinned);
                    if (!foundGap)
                    {
                        position++;
                    }
                }
            }

            if (foundGap)
            {
                List<BitWrapper> signalLayout = arrangeSignal.SignalLayout.OrderBy(s => s.MotorolaPosition).ToList();
                bool bypassSignalLayout = false;
                if (requiresPadding || arrangeSignal.BypassSignalLayout)
                {
                    // The layout is used only when it covers the signal length. If its first
                    // Length bits are all used, its flags are rewritten so exactly those count as
                    // used and the rest as padding. These are the layout's own bit objects, so the
                    // change stays on arrangeSignal.SignalLayout.
                    if (signalLayout.Count >= arrangeSignal.Length)
                    {
                        // Only do the following if its being used in its entirety
                        if (signalLayout.Take(arrangeSignal.Length).All(b => b.IsUsed && !b.IsUnusable))
                        {
                            for (int i = 0; i < signalLayout.Count; i++)
                            {
                                signalLayout[i].IsUsed = i < arrangeSignal.Length;
                                signalLayout[i].IsUnusable = i >= arrangeSignal.Length;
                            }
                        }

                        // Different algorithm to try find the correct start bit, because its not following a prior signal.
                        if (arrangeSignal.BypassSignalLayout || isPinned)
                        {
                            //Index of first used bit (which hopefully exists)
                            int startOfUsedBits = signalLayout.FindIndex(b => b.IsUsed && !b.IsUnusable);
                            //Index of first unused bit (which hopefully exists)
                            int endOfUnusedBits = signalLayout.FindIndex(b => b.IsUnusable);
                            //Represents how far the used bits are from our starting position.
                            int adjustment = startOfUsedBits - endOfUnusedBits;

                            // With an 8-bit Intel signal at start bit 4, the layout is bits 0-3
                            // unusable, 4-11 used and 12-15 unusable. startOfUsedBits 4 minus
                            // endOfUnusedBits 0 moves position from 4 back to 0, so the whole
                            // 16-bit layout is written from bit 0.
                            if (position >= adjustment && adjustment >= 0)
                            {
                                position -= adjustment;
                            }
                        }

                        // Once the layout is adopted, the write length becomes the layout size
                        // rather than the computed bit count.
                        bypassSignalLayout = true;
                    }
                }

                // Length for all cases
                // (this value should match arrange signal length) // (this is done because they want us to place it everywhere)
                int length = bypassSignalLayout ? signalLayout.Count : bits;

                // In case we are searching in a pinned position we must check that our bits will not hit the end of our can stream
                if (position + length > message.Count)
                {
                    foundGap = false;
                }
                else
                {
                    for (int j = 0; j < length; j++)
                    {
                        var bit = message[position + j];
                        // The sorted copy shares the bit objects with the caller's CAN-ordered
                        // list. This lookup finds each bit's slot there, so the result stays in
                        // CAN order.
                        var bitIndex = positionedSignals.IndexOf(bit);
                        var signalBit = positionedSignals[bitIndex];
                        SetBitUser(ref signalBit, arrangeSignal.Name, arrangeSignal.Id, isPinned);

                        if (bypassSignalLayout)
                        {
                            // Only padding bits (unusable and unused in the layout) are flagged
                            // unusable. They still get the signal as owner, so FindGap rejects
                            // them for later signals.
                            signalBit.IsUnusable = signalLayout[j].IsUnusable && !signalLayout[j].IsUsed;
                        }

                        positionedSignals[bitIndex] = signalBit;
                    }
                }
            }
            return (foundGap, positionedSignals);
        }

        /// <summary>
        /// This function will colour the background for signals which have overlapped onto the same bit.
        /// </summary>
        /// <param name="message">Message</param>
        private List<long> MarkCollisions(List<BitWrapper> message)
        {
            // This gathers the ids from every bit with two or more owners. For example, a bit
            // owned by 3 and 7 gives [3, 7].
            List<long> collisions = message.Where(m => m.Ids.Count>=2).SelectMany(m => m.Ids).Distinct().ToList();

            if (collisions.Any())
            {
                for (int i = 0; i < message.Count; i++)
                {
                    // Every bit carrying a colliding id is flagged, including bits that signal
                    // holds alone, so the whole signal shows as an error. With no collisions,
                    // HasError is left untouched.
                    message[i].HasError = message[i].Ids.Intersect(collisions).Any();
                }
            }

            return collisions;
        }

        /// <summary>
        /// The attempt is to determine what bytes are being spanned for the given signal.
        /// </summary>
        /// <param name="canFdFullSignal">The signal to inspect</param>
        private (List<int> bytesSpanned, List<BitWrapper> signalLayout) BytesSpanned(CanFdFullSignal canFdFullSignal)
        {
            var message = CreateMessage(Constants.MaximumFdMessageLength);
            // The signal is placed alone, as pinned, in a maximum-size FD message. It lands at its
            // own start bit and nothing else shares its bytes.
            var signal = ArrangeSignal.Create((int)canFdFullSignal.StartBit, (int)canFdFullSignal.Length, canFdFullSignal.ByteOrder, canFdFullSignal.Name, 0, 0, false);
            this.PositionSignalInMessage(ref message, ref signal, true);

            List<int> bytesSpanned = new List<int>();
            // Each group of eight CAN-ordered entries is one byte, so i / 8 is the byte index.
            for (int i = 0; i < message.Count; i = i + Constants.BitsInByte)
            {
                if (message.Skip(i).Take(Constants.BitsInByte).Any(s => s.Names.Contains(canFdFullSignal.Name)))
                {
                    bytesSpanned.Add(i / Constants.BitsInByte);
                }
            }
            // Mark the bytes we have spanned as unusable.
            this.MarkBytesAsNotUseable(ref message, bytesSpanned);

            // Calculate how many bytes this signal would usually require without spanning;
            var requiredLength = (int)Math.Ceiling((decimal)signal.Length / Constants.BitsInByte);
            // For Intel (except 1-bit signals) the layout is the signal's bits plus the free rest
            // of its spanned bytes. For Motorola that rest is included only when it spans more
            // bytes than ceil(length/8).
            List<BitWrapper> layout = signal.ByteOrder == ByteOrder.Intel ? message.Where(b => (signal.Length != 1 && b.IsUnusable) || b.IsUsed).ToList() : message.Where(b => (requiredLength < bytesSpanned.Count && b.IsUnusable) || b.IsUsed).ToList();

            return (bytesSpanned, layout);
        }

        /// <summary>
        /// Marks all byte spanned bits as unusable for the message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="bytesSpanned">Indexes of the spanned bytes</param>
        private void MarkBytesAsNotUseable(ref List<BitWrapper> message, List<int> bytesSpanned)
        {
            // Mark all unused bits as unusable so we don't overwrite.
            foreach (var byteIndex in bytesSpanned)
            {
                var byteStartPosition = byteIndex * Constants.BitsInByte;
                for (int i = byteStartPosition; i < byteStartPosition + Constants.BitsInByte; i++)
                {
                    // Used bits keep their state, and only free bits in the spanned bytes become
                    // unusable. Each byte index must lie inside the message, or the indexer
                    // throws.
                    if (!message[i].IsUsed)
                    {
                        message[i].IsUnusable = true;
                    }
                }
            }
        }
    }
}
