/*
 * Builds the text of a gateway INI configuration and a matching list of CAN FD signal definitions
 * from the output messages the user has laid out. CreateIniContent chooses a wheel-speed or
 * standard path to produce the per-signal channel lines. It then reads bus rates, termination and
 * acknowledgement from the view models held by IocProvider and wraps the lines in [CAN0]
 * (outbound) and [CAN1] (inbound) sections. Each path clones every source signal and rewrites its
 * identifier, group, start bit and format to describe where it appears on the outbound bus, so the
 * returned signals mirror the INI lines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using CanGatewaySetup.Enums;
using CanGatewaySetup.Properties;
using CanGatewaySetup.ViewModels;
using Melmevo.Core;
using Melmevo.DataSource;

namespace CanGatewaySetup.Classes
{
    public class OutputContentCreationV2 : IOutputContentCreation
    {
        /// <summary>
        /// One table serves two lookups in GetFlagsValue: value-type names and byte-order names.
        /// Their flag values are added together, so "signed" plus "intel" gives 192. A byte order
        /// with no key here, such as Motorola, adds nothing.
        /// </summary>
        private readonly Dictionary<string, int> unitsToFlags = new Dictionary<string, int>
        {
            ["unsigned"] = 0,
            ["single"] = 1,
            ["double"] = 2,
            ["pseudosigned"] = 32,
            ["signed"] = 64,
            ["intel"] = 128,
        };

        /// <summary>
        /// Cache for DataRate, filled on first access.
        /// </summary>
        private Dictionary<string, string> dataRate;

        /// <summary>
        /// Maps the rate strings shown in the view models to the values written after Rate= and
        /// DATARATE=. It is built lazily on first use rather than in a field initialiser.
        /// </summary>
        private Dictionary<string, string> DataRate => this.dataRate ?? (this.dataRate = new Dictionary<string, string>
        {
            { Resources.Rate125, Resources.Data125 },
            { Resources.Rate250, Resources.Data250 },
            { Resources.Rate500, Resources.Data500 },
            { Resources.Rate1000, Resources.Data1000 },
            { Resources.Rate2000, Resources.Data2000 },
            { Resources.Rate3000, Resources.Data3000 },
            { Resources.Rate4000, Resources.Data4000 },
        });

        /// <summary>
        /// Returns the FD signal list together with the full INI text. Sections are written in a
        /// fixed order: version comment, CAN0 settings, outbound channel lines, serial section,
        /// CAN1 settings, then inbound lines.
        /// </summary>
        public (Collection<CanFdFullSignal> canFdSignals, string outputText) CreateIniContent(List<OutputMessageViewModel> messages, bool enablePassthrough, WorkflowConfiguration workflow)
        {
            Collection<CanFdFullSignal> canFdSignals;
            StringBuilder outInboundStringBuilder, outboundStringBuilder;
            var serialOutboundStringBuilder = new StringBuilder();
            // Only the wheel-speed path fills the serial builder. In the standard path it stays
            // empty and contributes a blank line to the output.
            if (workflow == WorkflowConfiguration.WheelSpeeds)
            {
                (outInboundStringBuilder, outboundStringBuilder, serialOutboundStringBuilder, canFdSignals) = this.CreateWheelSpeedIniContent(messages);
            }
            else
            {
                (outInboundStringBuilder, outboundStringBuilder, canFdSignals) = this.CreateStandardIniContent(messages);
            }

            string outboundRate = this.TranslateRateValue(IocProvider.Instance.OutboundBusViewModel.SelectedBusRate);
            string outboundTermination = IocProvider.Instance.OutboundBusViewModel.Termination.ToString().ToLowerInvariant();
            string outboundAcknowledgement = IocProvider.Instance.OutboundBusViewModel.Acknowledgement.ToString().ToLowerInvariant();
            // The comparison with true makes a null CAN FD mode count as disabled.
            bool inboundCanFdEnabled = IocProvider.Instance.InboundBusViewModel.CanFdMode == true;
            string inboundRate = this.TranslateRateValue(IocProvider.Instance.InboundBusViewModel.SelectedBusRate);
            // An unrecognised data rate translates to an empty string, and then no DATARATE line
            // is written.
            string inboundDataRate = inboundCanFdEnabled ? this.TranslateRateValue(IocProvider.Instance.InboundBusViewModel.SelectedDataRate) : string.Empty;
            if (!string.IsNullOrEmpty(inboundDataRate))
            {
                inboundDataRate = "DATARATE=" + inboundDataRate + "\r\n";
            }

            // Every signal the builders produced is a CanFdFullSignal, so this is true whenever
            // any signal was emitted. With FD mode off, DATARATE repeats the nominal rate. For
            // example, a 500 rate yields both Rate= and DATARATE= set to the Data500 value.
            if (canFdSignals.Any() && !inboundCanFdEnabled)
            {
                inboundDataRate = "DATARATE=" + inboundRate + "\r\n";
            }

            string inboundTermination = IocProvider.Instance.InboundBusViewModel.Termination.ToString().ToLowerInvariant();
            string inboundAcknowledgement = IocProvider.Instance.InboundBusViewModel.Acknowledgement.ToString().ToLowerInvariant();
            string passThroughString = "PassThrough=" + enablePassthrough.ToString().ToLowerInvariant();

            var outputText = new StringBuilder();
            outputText.AppendLine("# " + this.WriteApplicationVersion());
            outputText.AppendLine("# VBox CAN Bus\r\n[CAN0]\r\nRate=" + outboundRate + "\r\nTermination=" + outboundTermination + "\r\nAcknowledgement=" + outboundAcknowledgement);
            outputText.AppendLine(outboundStringBuilder.ToString());
            // In the wheel-speed path the trailing comma has already been removed and a newline
            // added, so this trim changes nothing there.
            outputText.AppendLine(serialOutboundStringBuilder.ToString().TrimEnd(','));
            outputText.AppendLine("# Vehicle CAN Bus\r\n[CAN1]\r\nRate=" + inboundRate + "\r\nTermination=" + inboundTermination + "\r\n" + inboundDataRate +
                                  passThroughString + "\r\nAcknowledgement=" + inboundAcknowledgement);
            outputText.AppendLine(outInboundStringBuilder.ToString());

            return (canFdSignals, outputText.ToString());
        }

        /// <summary>
        /// Signals the user modified get INCHANNEL/CHANNELOUT conversion lines numbered by
        /// channelIndex. Unmodified signals get SIG/OUT pass-through lines numbered by index. The
        /// two counters advance independently, and a single arranger places the inbound signals of
        /// every message.
        /// </summary>
        private (StringBuilder outInboundStringBuilder, StringBuilder outboundStringBuilder, Collection<CanFdFullSignal> canFdSignals) CreateStandardIniContent(List<OutputMessageViewModel> messages)
        {
            StringBuilder outboundStringBuilder = new StringBuilder();
            StringBuilder inboundStringBuilder = new StringBuilder();
            StringBuilder outInboundStringBuilder = new StringBuilder();
            StringBuilder outOutboundStringBuilder = new StringBuilder();
            Collection<CanFdFullSignal> canFdSignals = new Collection<CanFdFullSignal>();
            int channelIndex = 0;
            int index = 0;
            var unitConverter = new UnitConverter();
            var arranger = new SignalArranger(MessageSize.CanFd);
            foreach (OutputMessageViewModel messageViewModel in messages)
            {
                // Computed once per message and shared by all its signals.
                uint messageDlc = this.CalculateMessageDlc(messageViewModel);

                var startBitService = IocProvider.Instance.StartBitService;

                foreach (OutputSignalViewModel signalViewModel in messageViewModel.Signals)
                {
                    var canFdSignal = signalViewModel.SourceSignal.Clone() as CanFdFullSignal;
                    // A signal whose clone is not a CanFdFullSignal is skipped completely: it
                    // produces no INI line, consumes no index and is not returned.
                    if (canFdSignal == null)
                    {
                        continue;
                    }

                    string inboundCanId = this.FormatIdentifier(signalViewModel.SourceSignal.Identifier, signalViewModel.SourceSignal.IsExtended);
                    string outboundCanId = this.FormatIdentifier(messageViewModel.Identifier, messageViewModel.Extended);
                    if (signalViewModel.IsModified)
                    {
                        // The conversion carries both input and output factor/offset, so the
                        // INCHANNEL and CHANNELOUT lines below take their scaling from the same
                        // object.
                        UnitConversion conversion = this.ManageConversions(unitConverter, signalViewModel.SourceConvertedSignal,
                            signalViewModel.OutputConvertedSignal);
                        List<BitWrapper> inbound = arranger.PlaceSignal(signalViewModel.SourceConvertedSignal);
                        StartBits inboundStartBit = startBitService.DetermineSignalStartBit(inbound, signalViewModel.SourceConvertedSignal);
                        this.GenerateInChannel(ref inboundStringBuilder, channelIndex, inboundCanId, signalViewModel.SourceConvertedSignal, inboundStartBit.IniConversion, conversion);

                        StartBits outboundStartBit = startBitService.DetermineSignalStartBit(messageViewModel, signalViewModel.OutputConvertedSignal);
                        // The post-increment runs after the line is written, so the INCHANNEL and
                        // CHANNELOUT lines for one signal share the same channel number.
                        this.GenerateOutChannel(ref outboundStringBuilder, channelIndex++, outboundCanId, signalViewModel.OutputConvertedSignal, outboundStartBit.IniConversion, conversion);

                        // This overload copies the complete converted description (format, scale,
                        // limits, units, length) into the clone, because the outbound signal may
                        // differ from the source.
                        this.SetCanSignal(ref canFdSignal, messageViewModel, signalViewModel.OutputConvertedSignal, messageDlc, outboundStartBit.Dbc);
                    }
                    else
                    {
                        (List<BitWrapper> bitWrappers, ArrangeSignal arrangedSignal) = arranger.PlaceSignal(signalViewModel.SourceSignal);
                        
                        StartBits inboundStartBit = startBitService.DetermineSignalStartBit(bitWrappers, signalViewModel.SourceSignal);

                        // Intel signals use the count of their laid-out bits, and other byte
                        // orders use the arranged length. The same length is written to both the
                        // SIG and OUT lines.
                        int length = arrangedSignal.ByteOrder == ByteOrder.Intel ? arrangedSignal.SignalLayout.Count : arrangedSignal.Length;
                        outInboundStringBuilder.AppendLine($"SIG={index},{inboundCanId},{inboundStartBit.IniStandard},{length}");

                        // When the user supplied an output description, its placement determines
                        // the outbound start bit; otherwise the source signal's own layout is
                        // used.
                        StartBits outboundStartBit = signalViewModel.OutputConvertedSignal != null
                            ? startBitService.DetermineSignalStartBit(messageViewModel, signalViewModel.OutputConvertedSignal)
                            : startBitService.DetermineSignalStartBit(messageViewModel, signalViewModel.SourceSignal);

                        // index is incremented only after the OUT line is written, so each SIG
                        // line and its OUT line use the same number.
                        outOutboundStringBuilder.AppendLine($"OUT={outboundCanId},{index++},{outboundStartBit.IniStandard},{length}");

                        this.SetCanSignal(ref canFdSignal, messageViewModel, signalViewModel.SourceSignal, messageDlc, outboundStartBit.Dbc);

                        // Only the name is taken from the output description. The clone keeps the
                        // source's scaling and format, because pass-through does not convert
                        // values.
                        if (signalViewModel.OutputConvertedSignal != null &&
                            !string.Equals(signalViewModel.SourceSignal.Name, signalViewModel.OutputConvertedSignal.Name))
                        {
                            canFdSignal.Name = signalViewModel.OutputConvertedSignal.Name;
                        }
                    }

                    canFdSignals.Add(canFdSignal);
                }
            }

            // Inserting at position 0 puts every conversion line ahead of every pass-through line
            // in each section, whatever order the signals arrived in.
            outInboundStringBuilder.Insert(0, inboundStringBuilder.ToString());
            outOutboundStringBuilder.Insert(0, outboundStringBuilder.ToString());

            return (outInboundStringBuilder, outOutboundStringBuilder, canFdSignals);
        }

        /// <summary>
        /// Gets the unit-to-unit conversion and sets each side's factor and offset on a copy, so
        /// the object Convert returned is left untouched. The double values are converted to
        /// decimal for the INI output.
        /// </summary>
        private UnitConversion ManageConversions(UnitConverter unitConverter, ConverterSignalViewModel inboundSignal, ConverterSignalViewModel outboundSignal)
        {
            UnitConversion converted = unitConverter.Convert(inboundSignal.Units, outboundSignal.Units).Copy();
            converted.InputFactor = Convert.ToDecimal(inboundSignal.Factor);
            converted.InputOffset = Convert.ToDecimal(inboundSignal.Offset);
            converted.OutputFactor = Convert.ToDecimal(outboundSignal.Factor);
            converted.OutputOffset = Convert.ToDecimal(outboundSignal.Offset);
            return converted;
        }

        /// <summary>
        /// Rounds the bytes the message uses up to the next size in the table, but never below the
        /// default code. For example, 70 consumed bits gives ceil(8.75) = 9 bytes, so the first
        /// entry ≥ 9 is 12. Above 64 bytes no entry matches, FirstOrDefault yields 0, and the
        /// default code is returned.
        /// </summary>
        private uint CalculateMessageDlc(OutputMessageViewModel message)
        {
            // Valid signal lengths
            uint[] lookup = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 };

            // Work out the number of bytes actually used
            decimal bytesConsumed = Math.Ceiling(message.ConsumedBits / 8M);
            return Math.Max(lookup.FirstOrDefault(d => d >= bytesConsumed), Constants.DefaultDataLengthCode);
        }

        /// <summary>
        /// Two-digit uppercase hex: 192 becomes "0xC0" and 1 becomes "0x01".
        /// </summary>
        private static string FormatFlags(int value) => $"0x{value:X2}";

        /// <summary>
        /// Lower-cases the enum names so they match the table keys. A ValueType of Signed with
        /// ByteOrder Intel gives 64 + 128 = 192.
        /// </summary>
        private int GetFlagsValue(ConverterSignalViewModel converterSignalViewModel)
        {
            int result = 0;
            if (this.unitsToFlags.TryGetValue(converterSignalViewModel.ValueType.ToString().ToLowerInvariant(), out int valueTypeResult))
            {
                result = valueTypeResult;
            }

            if (this.unitsToFlags.TryGetValue(converterSignalViewModel.ByteOrder.ToString().ToLowerInvariant(), out int byteOrderResult))
            {
                result += byteOrderResult;
            }

            return result;
        }

        /// <summary>
        /// Writes one numbered channel per wheel-speed signal. Each signal gets an inbound
        /// INCHANNEL or ENCCHANNEL line, an entry in the USART5 OUTCHANNEL list and a CHANNELOUT
        /// line on the outbound bus. All of them share wheelIndex, so the numbers line up across
        /// sections.
        /// </summary>
        private (StringBuilder outInboundStringBuilder, StringBuilder outboundStringBuilder, StringBuilder serialOutboundStringBuilder, Collection<CanFdFullSignal> canFdSignals) CreateWheelSpeedIniContent(List<OutputMessageViewModel> messages)
        {
            StringBuilder outInboundStringBuilder = new StringBuilder();
            StringBuilder outboundStringBuilder = new StringBuilder();
            StringBuilder serialOutboundStringBuilder = new StringBuilder();
            Collection<CanFdFullSignal> canFdSignals = new Collection<CanFdFullSignal>();
            SignalArranger arranger = new SignalArranger(MessageSize.CanFd);
            // Unlike the standard path, this creates its own StartBitService rather than using the
            // one held by IocProvider.
            StartBitService startBitService = new StartBitService();
            int wheelIndex = 0;

            var serialConfig = IocProvider.Instance.SerialViewModel;
            string rate = serialConfig.SelectedBaudRate;
            // Any mode other than SerialMode1 is written as 2.
            string mode = serialConfig.SelectedMode == Resources.SerialMode1 ? "1" : "2";

            serialOutboundStringBuilder
                .AppendLine("[USART5]")
                .AppendLine("Rate=" + rate)
                .AppendLine("Mode=" + mode)
                .Append("OUTCHANNEL=");
            foreach (var message in messages)
            {
                foreach (var signalViewModel in message.Signals)
                {
                    // Once the channel limit is reached, the remaining signals are skipped
                    // entirely and are missing from both the INI text and the returned list.
                    if (wheelIndex >= Constants.MaximumVehicleDbChannels)
                    {
                        continue;
                    }

                    // The scale includes the speed-unit conversion, so the inbound channel itself
                    // produces the converted value.
                    double factor = this.ScaleSignalUnit(signalViewModel.SourceSignal);
                    double serialFactor = 1;
                    double offset = signalViewModel.SourceSignal.Offset;
                    int outputOffset = 0;
                    int flags = this.CalculateFlags(signalViewModel.SourceSignal);
                    int serialFlags = 1;
                    const ByteOrder serialByteOrder = ByteOrder.Motorola;

                    if (signalViewModel.SourceSignal.IsEncrypted)
                    {
                        // The encrypted payload is written as concatenated uppercase hex bytes;
                        // bytes 0x0A and 0xFF become "0AFF". Factor and offset are still applied.
                        this.GenerateEncChannel(ref outInboundStringBuilder, wheelIndex, string.Join(string.Empty, signalViewModel.SourceSignal.EncryptedData.Select(x => $"{x:X2}")), factor, offset);
                    }
                    else
                    {
                        List<BitWrapper> inboundBitWrappers = arranger.PlaceSignal(signalViewModel.SourceSignal, signalViewModel.IsModified);
                        StartBits inboundStartBit = startBitService.DetermineSignalStartBit(inboundBitWrappers, signalViewModel.SourceSignal);
                        string id = this.FormatIdentifier(signalViewModel.SourceSignal.Identifier, signalViewModel.SourceSignal.IsExtended);

                        // InvariantCulture makes the factor and offset always use '.' as the
                        // decimal separator.
                        outInboundStringBuilder.AppendLine(CultureInfo.InvariantCulture, $"INCHANNEL={wheelIndex},{id},{inboundStartBit.IniConversion},{signalViewModel.SourceSignal.Length},{factor},{offset},{FormatFlags(flags)}");
                    }

                    // Each entry ends with a comma. The comma after the last one is removed once
                    // the loop finishes.
                    serialOutboundStringBuilder.Append($"{wheelIndex},{serialFactor},{outputOffset},");

                    // Need to publish on the outbound bus
                    var serialMessageId = this.FormatIdentifier(message.Identifier, message.Extended);
                    // Every wheel signal goes out at start bit 24 with the fixed outbound length,
                    // unit factor, zero offset and flags 0x01.
                    var serialStart = 24;
                    outboundStringBuilder.AppendLine($"CHANNELOUT={wheelIndex},{serialMessageId},{serialStart},{Constants.WheelSpeedOutboundSignalLength},{serialFactor},{outputOffset},{FormatFlags(serialFlags)}");
                    wheelIndex++;

                    var canFdSignal = signalViewModel.SourceSignal.Clone() as CanFdFullSignal;
                    if (canFdSignal != null)
                    {
                        canFdSignal.Group = this.WheelDbcName(message.Wheel);
                        // The hex text is parsed back into a number, so an extended identifier
                        // keeps the 0x80000000 bit that FormatIdentifier added.
                        canFdSignal.Identifier = Convert.ToUInt32(serialMessageId, 16);
                        // StartBit and OriginalStartBit are both set to 7 for every wheel signal,
                        // and the FD format is fixed to Motorola single.
                        canFdSignal.OriginalStartBit = 7;
                        canFdSignal.StartBit = 7;
                        canFdSignal.DataLengthCode = Constants.DefaultDataLengthCode;
                        canFdSignal.Name = signalViewModel.SourceSignal.Name;
                        canFdSignal.Length = Constants.WheelSpeedOutboundSignalLength;
                        canFdSignal.Offset = offset;
                        canFdSignal.Scale = 1;

                        if (Maths.Compare(serialFactor, 1) != ValueIs.Equal)
                        {
                            canFdSignal.Units = "km/h";
                        }

                        canFdSignal.ByteOrder = serialByteOrder;
                        canFdSignal.DataFormat = DataFormat.Single;
                        canFdSignals.Add(canFdSignal);
                    }
                }
            }

            // Drops the final character, which is the comma after the last OUTCHANNEL entry, and
            // then ends the line.
            serialOutboundStringBuilder.Length--;
            serialOutboundStringBuilder.AppendLine();

            return (outInboundStringBuilder, outboundStringBuilder, serialOutboundStringBuilder, canFdSignals);
        }

        /// <summary>
        /// Standard identifiers are padded to three hex digits, so 0x5 becomes "0x005". Extended
        /// identifiers get eight digits with the top bit set, so 0x18FF00 becomes "0x8018FF00". A
        /// value that already has that bit set is left unchanged.
        /// </summary>
        private string FormatIdentifier(uint identifier, bool isExtended)
        {
            if (!isExtended)
            {
                return $"0x{identifier:X3}";
            }

            uint extendedIdValue = identifier;
            if (extendedIdValue < 0x80000000)
            {
                extendedIdValue += 0x80000000;
            }

            return $"0x{extendedIdValue:X8}";
        }

        private string WheelDbcName(WheelLocation wheel)
        {
            // Indexed by the enum's underlying value. A value of 0 gives an empty abbreviation, so
            // the group name ends in "_". A value above 4 throws IndexOutOfRangeException.
            string wheelAbbreviation = new[] { string.Empty, "FL", "FR", "RL", "RR" }[(int)wheel];
            return $"{Constants.WheelSpeedGroupName}_{wheelAbbreviation}";
        }

        /// <summary>
        /// A rate string with no entry translates to an empty string. A null key makes TryGetValue
        /// throw.
        /// </summary>
        private string TranslateRateValue(string value) => this.DataRate.TryGetValue(value, out string output) ? output : string.Empty;

        private double ScaleSignalUnit(CanFdFullSignal signal)
        {
            double wheelscaling = 1;
            // Spaces, slashes and underscores are stripped before comparing, so "m/s", "m_s" and
            // "M S" all become "ms".
            string units = signal.Units.Replace(" ", string.Empty).Replace("/", string.Empty).Replace("_", string.Empty).ToLowerInvariant();
            if (string.Equals(units, "ms"))
            {
                // Each branch multiplies by the standard factor that turns its unit into km/h: m/s
                // × 3.6, mph × 1.60934, knots × 1.852. Any other unit leaves the scale as it is.
                wheelscaling = 3.6;
            }
            else if (string.Equals(units, "mph"))
            {
                wheelscaling = 1.60934;
            }
            else if (string.Equals(units, "knots"))
            {
                wheelscaling = 1.852;
            }

            return signal.Scale * wheelscaling;
        }

        private int CalculateFlags(CanFdFullSignal signal)
        {
            // Indexed by the underlying value of DataFormat, so a value outside 0–4 throws. The
            // byte order's underlying value times 128 is added on top. For example, format value 1
            // with byte-order value 1 gives 64 + 128 = 192.
            int[] dataFormatFlags = { 0, 64, 32, 1, 2 };
            return dataFormatFlags[(int)signal.DataFormat] + (int)signal.ByteOrder * 128;
        }

        private void GenerateEncChannel(ref StringBuilder inboundStringBuilder, int index, string encryptedSignal, double inboundFactor, double inboundOffset)
        {
            inboundStringBuilder.AppendLine(CultureInfo.InvariantCulture, $"ENCCHANNEL={index},{encryptedSignal},{inboundFactor},{inboundOffset}");
        }

        private void GenerateInChannel(ref StringBuilder inboundStringBuilder, int index, string canId, ConverterSignalViewModel inboundSignalViewModel, uint inboundStartBit, UnitConversion unitConversion)
        {
            inboundStringBuilder.AppendLine(this.GenerateChannel("INCHANNEL", index, canId, inboundSignalViewModel, inboundStartBit, unitConversion.InputFactor,
                unitConversion.InputOffset));
        }

        private void GenerateOutChannel(ref StringBuilder outboundStringBuilder, int index, string canId, ConverterSignalViewModel outboundSignalViewModel, uint outboundStartBit, UnitConversion unitConversion)
        {
            outboundStringBuilder.AppendLine(this.GenerateChannel("CHANNELOUT", index, canId, outboundSignalViewModel, outboundStartBit, unitConversion.OutputFactor,
                unitConversion.OutputOffset));
        }

        /// <summary>
        /// Produces one line in the form tag=index,id,startBit,length,factor,offset,flags. It uses
        /// invariant culture so the decimals always use '.'.
        /// </summary>
        private string GenerateChannel(string tag, int index, string canId, ConverterSignalViewModel converterSignalViewModel, uint startBit, decimal factor, decimal offset)
        {
            // uint.MaxValue means the start bit service found no bit. In that case the view
            // model's StartBit is used; if that is null too, 4294967295 is written.
            if (startBit == uint.MaxValue)
            {
                startBit = converterSignalViewModel.StartBit ?? uint.MaxValue;
            }

            return string.Create(CultureInfo.InvariantCulture, $"{tag}={index},{canId},{startBit},{converterSignalViewModel.Length},{factor},{offset},{FormatFlags(this.GetFlagsValue(converterSignalViewModel))}");
        }

        private void SetCanSignal(ref CanFdFullSignal canFdFullSignal, OutputMessageViewModel messageViewModel, ConverterSignalViewModel outboundSignalViewModel, uint messageDlc, uint startBit)
        {
            canFdFullSignal.DataLengthCode = messageDlc;
            canFdFullSignal.Group = messageViewModel.Name;
            canFdFullSignal.Identifier = messageViewModel.Identifier;
            canFdFullSignal.IsExtended = messageViewModel.Extended;
            canFdFullSignal.StartBit = startBit;
            canFdFullSignal.Name = outboundSignalViewModel.Name;
            canFdFullSignal.ByteOrder = outboundSignalViewModel.ByteOrder;
            canFdFullSignal.DataFormat = outboundSignalViewModel.ValueType;
            canFdFullSignal.Scale = outboundSignalViewModel.Factor;
            canFdFullSignal.Offset = outboundSignalViewModel.Offset;
            canFdFullSignal.Maximum = outboundSignalViewModel.Maximum;
            canFdFullSignal.Minimum = outboundSignalViewModel.Minimum;
            canFdFullSignal.Units = outboundSignalViewModel.Units;
            canFdFullSignal.Length = outboundSignalViewModel.Length;
        }

        /// <summary>
        /// Only identity and placement are overwritten here. The clone keeps the source signal's
        /// scale, offset, format, limits and units.
        /// </summary>
        private void SetCanSignal(ref CanFdFullSignal canFdFullSignal, OutputMessageViewModel messageViewModel, CanFdFullSignal sourceSignal, uint messageDlc, uint startBit)
        {
            canFdFullSignal.StartBit = startBit;
            canFdFullSignal.DataLengthCode = messageDlc;
            canFdFullSignal.Group = messageViewModel.Name;
            canFdFullSignal.Identifier = messageViewModel.Identifier;
            canFdFullSignal.IsExtended = messageViewModel.Extended;
            canFdFullSignal.Name = sourceSignal.Name;
        }

        private string WriteApplicationVersion()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                return Resources.ApplicationTitle;
            }

            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(entryAssembly.Location);
            string fileVersion = $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}.{versionInfo.FileBuildPart}.{versionInfo.FilePrivatePart}";
            return $"{Resources.ApplicationTitle} {fileVersion}";
        }
    }
}
