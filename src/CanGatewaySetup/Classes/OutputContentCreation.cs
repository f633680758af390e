/*
 * Builds the text of a gateway INI file and the list of signals the gateway will send, from the
 * user's output messages and the bus settings held by the shared view models. CreateIniContent
 * picks one of two builders by workflow: CreateStandardIniContent or CreateWheelSpeedIniContent.
 * Each builder walks every signal of every message and returns input channel lines, output channel
 * lines and cloned output signals. CreateIniContent then wraps these lines in an outbound [CAN0]
 * section and an inbound [CAN1] section. The helpers format identifiers, flag bytes, payload
 * lengths and rate values. Input and output lines for one signal share a channel number, so the
 * builders must write them in step.
 */
using CanGatewaySetup.Enums;
using CanGatewaySetup.Properties;
using CanGatewaySetup.ViewModels;
using Melmevo.Core;
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CanGatewaySetup.Classes
{
    public class OutputContentCreation
    {
        /// <summary>
        /// Flag values keyed by the lower-case name of a DataFormat or ByteOrder value.
        /// GetFlagsValue adds one format value and one byte order value, so Signed with Intel gives
        /// 64 + 128 = 192.
        /// </summary>
        private readonly Dictionary<string, int> _unitsToFlags = new Dictionary<string, int>
        {
            ["unsigned"] = 0,
            ["single"] = 1,
            ["double"] = 2,
            ["pseudosigned"] = 32,
            ["signed"] = 64,
            ["intel"] = 128
        };

        private Dictionary<string, string> _dataRate;
        /// <summary>
        /// Maps the display rate strings from Resources to the values written to the file. It is
        /// built on first use and then reused.
        /// </summary>
        private Dictionary<string, string> DataRate => _dataRate ??
            (_dataRate = new Dictionary<string, string>
            {
                { Resources.Rate125, Resources.Data125 },
                { Resources.Rate250, Resources.Data250 },
                { Resources.Rate500, Resources.Data500 },
                { Resources.Rate1000, Resources.Data1000 },
                { Resources.Rate2000, Resources.Data2000 },
                { Resources.Rate3000, Resources.Data3000 },
                { Resources.Rate4000, Resources.Data4000 }
            });


        /// <summary>
        /// Returns the output signals together with the whole INI text. The text is laid out in
        /// this order: outbound bus section, output channels, serial block, inbound bus section,
        /// input channels.
        /// </summary>
        public (Collection<CanFdFullSignal> outputSignals, string outputContent) CreateIniContent
            (List<OutputMessageViewModel> messages, bool enablePassthrough, WorkflowConfiguration workflow)
        {
            Collection<CanFdFullSignal> outputSignals;
            StringBuilder inputIni;
            StringBuilder outputIni;
            // Only the wheel speed path fills this; on the standard path it stays empty and
            // produces a blank line.
            StringBuilder serialContent = new StringBuilder();
            if (workflow == WorkflowConfiguration.WheelSpeeds)
            {
                (inputIni, outputIni, serialContent, outputSignals) = CreateWheelSpeedIniContent(messages);
            }
            else
            {
                (inputIni, outputIni, outputSignals) = CreateStandardIniContent(messages);
            }

            string rateValue = this.TranslateRateValue(IocProvider.Instance.OutboundBusViewModel.SelectedBusRate);
            string outboundBusTermination = IocProvider.Instance.OutboundBusViewModel.Termination.ToString().ToLowerInvariant();
            string outboundAck = IocProvider.Instance.OutboundBusViewModel.Acknowledgement.ToString().ToLowerInvariant();

            // CanFdMode is compared with true, so a null value counts as classic CAN.
            bool isFdInbound = IocProvider.Instance.InboundBusViewModel.CanFdMode == true;
            string inboundBusRate = this.TranslateRateValue(IocProvider.Instance.InboundBusViewModel.SelectedBusRate);
            string dataRate = isFdInbound ? this.TranslateRateValue(IocProvider.Instance.InboundBusViewModel.SelectedDataRate) : string.Empty;
            if (!string.IsNullOrEmpty(dataRate))
            {
                dataRate = $"DATARATE={dataRate}\r\n";
            }

            // A classic CAN inbound bus still gets a DATARATE line whenever any output signal
            // exists, set equal to the arbitration rate. With CAN FD and an unknown data rate, no
            // DATARATE line is written.
            if (outputSignals.Any() && !isFdInbound)
            {
                dataRate = $"DATARATE={inboundBusRate}\r\n";
            }

            string inboundBusTermination = IocProvider.Instance.InboundBusViewModel.Termination.ToString().ToLowerInvariant();
            string inboundAck = IocProvider.Instance.InboundBusViewModel.Acknowledgement.ToString().ToLowerInvariant();
            string passthroughValue = "PassThrough=" + enablePassthrough.ToString().ToLowerInvariant();

            StringBuilder iniContent = new StringBuilder();
            iniContent.AppendLine($"# VBox CAN Bus\r\n[CAN0]\r\nRate={rateValue}\r\nTermination={outboundBusTermination}\r\nAcknowledgement={outboundAck}");
            iniContent.AppendLine(outputIni.ToString());
            // Strips any commas left at the very end of the serial block text.
            iniContent.AppendLine(serialContent.ToString().TrimEnd(','));
            iniContent.AppendLine($"# Vehicle CAN Bus\r\n[CAN1]\r\nRate={inboundBusRate}\r\nTermination={inboundBusTermination}\r\n{dataRate}{passthroughValue}\r\nAcknowledgement={inboundAck}");
            iniContent.AppendLine(inputIni.ToString());

            return (outputSignals, iniContent.ToString());
        }

        /// <summary>
        /// Writes one input line and one output line for each signal that clones to a
        /// CanFdFullSignal and appears in the message's SignalPositions. Modified signals get full
        /// lines with scale, offset and flags. Unmodified signals get only position and length.
        /// </summary>
        private (StringBuilder inputIni, StringBuilder outputIni, Collection<CanFdFullSignal> outputSignals) CreateStandardIniContent(List<OutputMessageViewModel> messages)
        {
            StringBuilder inputIni = new StringBuilder();
            StringBuilder outputIni = new StringBuilder();
            Collection<CanFdFullSignal> outputSignals = new Collection<CanFdFullSignal>();
            // Shared by the input and output lines of a signal. It is only incremented when the
            // output line is written, so INCHANNEL/SIG n always pairs with CHANNELOUT/OUT n.
            uint channelCounter = 0;

            foreach (var message in messages)
            {
                // True when no signal in the message is multiplexed. Unmodified output lines then
                // reuse the source start bit.
                bool isStandard = message.Signals.All(s => s.SourceSignal.MultiplexorType != MultiplexorType.MultiplexedSignal);

                uint messageDlc = CalculateMessageDlc(message);

                // The arranger's frame size follows the outbound bus mode. It is used to convert
                // Motorola start bits into bus positions.
                SignalArranger signalArranger = new SignalArranger(IocProvider.Instance.OutboundBusViewModel.CanFdMode == true ?
                                                                    MessageSize.CanFd :
                                                                    MessageSize.Can);

                foreach (var signal in message.Signals)
                {
                    if (!(signal.SourceSignal.Clone() is CanFdFullSignal output))
                    {
                        continue;
                    }

                    string originalName = signal.OutputConvertedSignal?.Name ?? signal.SourceSignal.Name;

                    // Skipped signals use no channel number.
                    if (!message.SignalPositions.Any(p => string.Equals(p.Name, originalName)))
                    {
                        continue;
                    }

                    string sourceIdentifierString = this.FormatIdentifier(signal.SourceSignal.Identifier, signal.SourceSignal.IsExtended);
                    // For Motorola signals the start bit comes from OriginalStartBit and Length
                    // through the arranger. Other signals use StartBit as it is.
                    uint sourceStartBit = signal.SourceSignal.ByteOrder == ByteOrder.Motorola ?
                        (uint)signalArranger.MotorolaToCanBusPosition((int)signal.SourceSignal.OriginalStartBit, (int)signal.SourceSignal.Length) :
                        signal.SourceSignal.StartBit;
                    // The source scale is the signal scale multiplied by any converter factor, and
                    // the offset is the sum of the two. For example, scale 0.1 with factor 2 and
                    // offset 5 with converter offset 1 gives 0.2 and 6.
                    decimal sourceScale = Convert.ToDecimal(signal.SourceSignal.Scale * (signal.SourceConvertedSignal?.Factor ?? 1.0));
                    decimal sourceOffset = Convert.ToDecimal(signal.SourceSignal.Offset + (signal.SourceConvertedSignal?.Offset ?? 0.0));
                    if (sourceScale == 0.0m)
                    { // Prevent divide by zero error in Thesis
                        sourceScale = 1.0m;
                    }
                    int sourceFlags = this.GetFlagsValue(signal.SourceConvertedSignal, signal.SourceSignal);

                    if (signal.IsModified)
                    {
                        // The invariant culture keeps a dot as the decimal point in scale and
                        // offset.
                        inputIni.AppendLine(string.Format(CultureInfo.InvariantCulture, "INCHANNEL={0},0x{1},{2},{3},{4},{5},{6}",
                            channelCounter,
                            sourceIdentifierString,
                            sourceStartBit,
                            signal.SourceSignal.Length,
                            sourceScale,
                            sourceOffset,
                            FormatFlags(sourceFlags)));
                    }
                    else
                    {
                        inputIni.AppendLine($"SIG={channelCounter},0x{sourceIdentifierString},{sourceStartBit},{signal.SourceSignal.Length}");
                    }

                    string outputIdentifierString = this.FormatIdentifier(message.Identifier, message.Extended);
                    // A converter's offset, factor and length replace the source values on the
                    // output side.
                    decimal outputOffset = Convert.ToDecimal(signal.OutputConvertedSignal?.Offset ?? signal.SourceSignal.Offset);
                    decimal outputScale = signal.OutputConvertedSignal != null
                        ? Convert.ToDecimal(signal.OutputConvertedSignal.Factor)
                        : Convert.ToDecimal(signal.SourceSignal.Scale);
                    if (outputScale == 0.0m)
                    { // Prevent divide by zero error in Thesis
                        outputScale = 1.0m;
                    }
                    int outputFlags = GetFlagsValue(signal.OutputConvertedSignal, signal.SourceSignal);
                    uint outputSignalSize = signal.OutputConvertedSignal?.Length ?? signal.SourceSignal.Length;
                    //Reverse order to get correct reverse order of output message index
                    List<BitWrapper> positions = (signal.OutputConvertedSignal?.ByteOrder ?? signal.SourceSignal.ByteOrder) == ByteOrder.Motorola ?
                        message.SignalPositions :
                        message.SignalPositions.OrderBy(p => p.MotorolaPosition).ToList();
                    BitWrapper item = positions.FirstOrDefault(p => string.Equals(p.Name, signal.OutputConvertedSignal?.Name ?? signal.SourceSignal.Name));
                    // Motorola outputs take the CAN bus position of the named bit slot, and other
                    // outputs take its Motorola position.
                    uint outputStartBit = (uint)((signal.OutputConvertedSignal?.ByteOrder ?? signal.SourceSignal.ByteOrder) == ByteOrder.Motorola ? item.CanBusPosition : item.MotorolaPosition);
                    if (signal.IsModified)
                    {
                        outputIni.AppendLine(string.Format(CultureInfo.InvariantCulture, "CHANNELOUT={0},0x{1},{2},{3},{4},{5},{6}",
                            channelCounter++,
                            outputIdentifierString,
                            outputStartBit,
                            outputSignalSize,
                            outputScale,
                            outputOffset,
                            FormatFlags(outputFlags)));
                    }
                    else
                    {
                        outputIni.AppendLine($"OUT=0x{outputIdentifierString},{channelCounter++},{(isStandard ? sourceStartBit : outputStartBit)},{outputSignalSize}");
                    }

                    // Copies the converter's properties onto the clone, so the returned signal
                    // describes the converted output and not the source.
                    if (signal.OutputConvertedSignal is ConverterSignalViewModel converted)
                    { // Override outputted values so they will be read in correctly
                        output.Name = converted.Name;
                        output.ByteOrder = converted.ByteOrder;
                        output.DataFormat = converted.ValueType;
                        output.Units = converted.Units;
                        output.Scale = converted.Factor;
                        output.Offset = converted.Offset;
                        output.Maximum = converted.Maximum;
                        output.Minimum = converted.Minimum;
                    }
                    else
                    {
                        output.Name = signal.SourceSignal.Name;
                    }

                    // The message's name, identifier and computed payload length replace the
                    // source frame's values.
                    output.Group = message.Name;
                    output.Identifier = message.Identifier;
                    output.DataLengthCode = messageDlc;
                    output.StartBit = outputStartBit;
                    // For Motorola outputs the returned signal stores the Motorola position, while
                    // the INI line holds the CAN bus position. If no slot matches by name, it
                    // stores 0.
                    if ((signal.OutputConvertedSignal?.ByteOrder ?? signal.SourceSignal.ByteOrder) == ByteOrder.Motorola)
                    {
                        item = positions.FirstOrDefault(p => string.Equals(p.Name, (signal.OutputConvertedSignal?.Name ?? signal.SourceSignal.Name)));
                        output.StartBit = (uint)(item?.MotorolaPosition ?? 0);
                    }
                    
                    output.Length = outputSignalSize;
                    output.IsExtended = message.Extended;

                    outputSignals.Add(output);
                }
            }

            return (inputIni, outputIni, outputSignals);
        }

        /// <summary>
        /// Rounds the message's used bits up to whole bytes and returns the smallest allowed CAN FD
        /// payload length that fits them. For example, 8.75 bytes rounds to 9, which gives 12. More
        /// than 64 bytes matches no entry, so FirstOrDefault returns 0.
        /// </summary>
        private uint CalculateMessageDlc(OutputMessageViewModel message)
        {
            uint[] values = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 };
            decimal bytesConsumed = Math.Ceiling((decimal)message.ConsumedBits / Constants.BitsInByte);

            return values.FirstOrDefault(d => d >= bytesConsumed);
        }

        /// <summary>
        /// Two uppercase hex digits with a 0x prefix, so 192 becomes "0xC0".
        /// </summary>
        private static string FormatFlags(int value)
        {
            return string.Format("0x{0:X2}", value);
        }

        /// <summary>
        /// A converter's format and byte order take priority over the signal's own. A name with no
        /// table entry adds nothing, so Motorola contributes 0.
        /// </summary>
        private int GetFlagsValue(ConverterSignalViewModel converterSignal, ICanSignal canSignal)
        {
            int flags = 0;

            DataFormat dataFormat = converterSignal?.ValueType ?? canSignal.DataFormat;
            ByteOrder byteOrder = converterSignal?.ByteOrder ?? canSignal.ByteOrder;

            if (this._unitsToFlags.TryGetValue(dataFormat.ToString().ToLowerInvariant(), out int value))
            {
                flags = value;
            }

            if (this._unitsToFlags.TryGetValue(byteOrder.ToString().ToLowerInvariant(), out int order))
            {
                flags += order;
            }

            return flags;
        }

        /// <summary>
        /// Writes every signal as a fixed-size outbound channel on the wheel's frame. It also
        /// builds a USART5 serial block that lists, for each channel, its number, unit scale and
        /// zero offset.
        /// </summary>
        private (StringBuilder inputIni, StringBuilder outputIni, StringBuilder serialIni, Collection<CanFdFullSignal> outputSignals) CreateWheelSpeedIniContent(List<OutputMessageViewModel> messages)
        {
            StringBuilder inputIni = new StringBuilder();
            StringBuilder outputIni = new StringBuilder();
            StringBuilder serialIni = new StringBuilder();
            Collection<CanFdFullSignal> outputSignals = new Collection<CanFdFullSignal>();
            int counter = 0;
            var wheelSpeedSettings = IocProvider.Instance.SerialViewModel;
            string baud = wheelSpeedSettings.SelectedBaudRate;
            // Any mode other than SerialMode1 is written as 2.
            string mode = wheelSpeedSettings.SelectedMode == Resources.SerialMode1 ? "1" : "2";
            serialIni.AppendLine("[USART5]")
                        .AppendLine("Rate=" + baud)
                        .AppendLine("Mode=" + mode)
                        .Append("OUTCHANNEL=");

            foreach (var message in messages)
            {
                foreach (var signal in message.Signals)
                {
                    // Once the channel limit is reached, every remaining signal in all messages is
                    // left out of all three outputs.
                    if (counter >= Constants.MaximumVehicleDbChannels)
                        continue;

                    double sourceScalar = signal.SourceSignal.Scale;
                    // The unit factor becomes the output channel's scale. The source scale and
                    // offset stay on the input line.
                    double scaledSourceScalar = this.ScaleSignalUnit(signal.SourceSignal);
                    double sourceOffset = signal.SourceSignal.Offset;
                    int outputOffset = 0;
                    int sourceFlags = this.CalculateFlags(signal.SourceSignal);
                    // 1 matches the "single" entry of the flags table and the Single format given
                    // to the returned signal.
                    int outputFlags = 1;
                    uint sourceStartBit = signal.SourceSignal.StartBit;
                    ByteOrder outputByteOrder = ByteOrder.Motorola;
                    if (!signal.SourceSignal.IsEncrypted)
                    {
                        string sourceIdentifierString = this.FormatIdentifier(signal.SourceSignal.Identifier, signal.SourceSignal.IsExtended);

                        inputIni.AppendLine(string.Format(CultureInfo.InvariantCulture, "INCHANNEL={0},0x{1},{2},{3},{4},{5},{6}",
                            counter,
                            sourceIdentifierString,
                            sourceStartBit,
                            signal.SourceSignal.Length,
                            sourceScalar,
                            sourceOffset,
                            FormatFlags(sourceFlags)));
                    }
                    else
                    {
                        // Encrypted signals write their encrypted bytes as one run of uppercase
                        // hex pairs instead of an identifier and bit position. For example, bytes
                        // 0x1A and 0x2B become "1A2B".
                        inputIni.AppendLine(string.Format(CultureInfo.InvariantCulture, "ENCCHANNEL={0},{1},{2},{3}",
                            counter,
                            string.Join(string.Empty, signal.SourceSignal.EncryptedData.Select(x => x.ToString("X2"))),
                            sourceScalar,
                            sourceOffset));
                    }

                    // Each entry ends with a comma. The last one is removed after the loop.
                    serialIni.Append(CultureInfo.InvariantCulture, $"{counter},{scaledSourceScalar},{outputOffset},");

                    string outputIdentifierString = "0x" + this.FormatIdentifier(message.Identifier, message.Extended);
                    uint halfWordCount = 0;
                    uint outputSignalSize = Constants.WheelSpeedOutboundSignalLength;

                    // Each wheel channel starts at bit 0 of the outbound frame, with the fixed
                    // wheel speed length.
                    outputIni.AppendLine(string.Format(CultureInfo.InvariantCulture, "CHANNELOUT={0},{1},{2},{3},{4},{5},{6}",
                            counter,
                            outputIdentifierString,
                            halfWordCount,
                            outputSignalSize,
                            scaledSourceScalar,
                            outputOffset,
                            FormatFlags(outputFlags)));

                    // The counter advances before the clone check, so a signal that fails to clone
                    // still uses a channel number.
                    counter++;

                    CanFdFullSignal output = signal.SourceSignal.Clone() as CanFdFullSignal;
                    if (output == null)
                        continue;

                    output.Group = this.WheelDbcName(message.Wheel);
                    // Parses the formatted identifier back from hex. For an extended identifier
                    // the value therefore keeps the top bit set by FormatIdentifier.
                    output.Identifier = Convert.ToUInt32(outputIdentifierString, 16);
                    output.OriginalStartBit = 24u;
                    output.StartBit = 24u;
                    output.DataLengthCode = Constants.DefaultDataLengthCode;
                    output.Name = signal.SourceSignal.Name;
                    output.Length = outputSignalSize;
                    output.Offset = sourceOffset;
                    output.Scale = 1;
                    
                    // A unit factor other than 1, within 1e-11, means the value was converted, so
                    // the returned signal is labelled km/h.
                    if (Maths.Compare(scaledSourceScalar, 1, 1e-11) != ValueIs.Equal)
                    {
                        output.Units = "km/h";
                    }

                    output.ByteOrder = outputByteOrder;
                    output.DataFormat = DataFormat.Single;
                    outputSignals.Add(output);
                }
            }
            // Drops the final character, which is the trailing comma after the last entry, and
            // then ends the line.
            serialIni.Length--;
            serialIni.AppendLine();

            return (inputIni, outputIni, serialIni, outputSignals);
        }

        /// <summary>
        /// Standard identifiers use at least three hex digits, so 0x7B becomes "07B". Extended
        /// identifiers get the top bit added when it is not already set and are padded to eight
        /// digits, so 0x18FF0001 becomes "98FF0001".
        /// </summary>
        private string FormatIdentifier(uint identifier, bool isExtended)
        {
            if (!isExtended)
            {
                return string.Format("{0:X3}", identifier);
            }

            uint newAddress = identifier;
            if (newAddress < 0x80000000)
            {
                newAddress += 0x80000000;
            }
            return string.Format("{0:X8}", newAddress);
        }

        private string WheelDbcName(WheelLocation wheel)
        {
            // Position 0 is empty, so an enum value of 2 gives "Wheel_Speed_FR".
            string[] wheels = { string.Empty, "FL", "FR", "RL", "RR" };
            return "Wheel_Speed_" + wheels[(int)wheel];
        }

        /// <summary>
        /// A rate that is missing from the table returns an empty string, which leaves an empty
        /// value in the file.
        /// </summary>
        private string TranslateRateValue(string value)
        {
            if (!DataRate.TryGetValue(value, out string rate))
            {
                return string.Empty;
            }

            return rate;
        }

        private double ScaleSignalUnit(CanFdFullSignal signal)
        {
            // Spaces, slashes and underscores are removed and the text is lower-cased before
            // matching, so "m/s" and "M_S" both match "ms". Each factor converts that unit to
            // km/h. Any other unit returns 1.
            switch (signal.Units.Replace(" ", string.Empty).Replace("/", string.Empty).Replace("_", string.Empty).ToLowerInvariant())
            {
                case "ms":
                    return 3.6;
                case "mph":
                    return 1.60934;
                case "knots":
                    return 1.852;
            }

            return 1;
        }

        /// <summary>
        /// The data format's integer value indexes the table, and the byte order's integer value is
        /// multiplied by 128. For example, format index 1 with byte order value 1 gives 64 + 128 =
        /// 192.
        /// </summary>
        private int CalculateFlags(CanFdFullSignal signal)
        {
            int[] dataFormat = { 0, 64, 32, 1, 2 };
            return dataFormat[(int)signal.DataFormat] + (int)signal.ByteOrder * 128;
        }
    }
}
