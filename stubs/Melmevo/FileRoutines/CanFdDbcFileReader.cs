// Stand-in for Melmevo.FileRoutines.Can_Fd_Files' CanFdDbcFileReader: reads the messages and signals of a DBC file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.FileRoutines.Can_Fd_Files
{
    public class CanFdDbcFileReader
    {
        private static readonly Regex MessageLine = new Regex(@"^BO_\s+(\d+)\s+(\w+)\s*:\s*(\d+)");
        private static readonly Regex SignalLine = new Regex(
            @"^SG_\s+(\w+)\s*(m\d+M?|M)?\s*:\s*(\d+)\|(\d+)@([01])([+-])\s*\(([^,]*),([^)]*)\)\s*\[([^|]*)\|([^\]]*)\]\s*""([^""]*)""\s*(.*)$");
        private static readonly Regex ValueTypeLine = new Regex(@"^SIG_VALTYPE_\s+(\d+)\s+(\w+)\s*:\s*(\d)");
        private static readonly Regex AttributeLine = new Regex(@"^BA_(DEF_DEF_|DEF_)?\s+(BO_\s+)?""(\w+)""\s+(?:BO_\s+(\d+)\s+)?(.*?)\s*;?$");

        private readonly string filename;

        public CanFdDbcFileReader(string filename)
        {
            this.filename = filename;
        }

        public ICanFdFile Load()
        {
            var file = new CanFdFile();
            var messages = new Dictionary<uint, CanFdMessage>();
            var frameFormats = new List<string>();
            string busType = null;
            CanFdMessage message = null;
            var inString = false;

            foreach (var rawLine in ReadText().Split('\n'))
            {
                var line = rawLine.Trim();
                var wasInString = inString;
                inString ^= Regex.Matches(line, @"(?<!\\)""").Count % 2 == 1;
                if (wasInString)
                {
                    continue;
                }

                Match match;
                if ((match = MessageLine.Match(line)).Success)
                {
                    var id = uint.Parse(match.Groups[1].Value);
                    message = match.Groups[2].Value == "VECTOR__INDEPENDENT_SIG_MSG" ? null
                        : CanFdMessage.Create(id & 0x7FFFFFFF, (id & 0x80000000) != 0, match.Groups[2].Value, new ICanFdSignal[0]);
                    if (message != null)
                    {
                        message.MessageSize = uint.Parse(match.Groups[3].Value);
                        messages[id] = message;
                        file.Messages.Add(message);
                    }
                }
                else if ((match = SignalLine.Match(line)).Success && message != null)
                {
                    var signal = CanFdSignal.Create(match.Groups[1].Value, uint.Parse(match.Groups[3].Value), uint.Parse(match.Groups[4].Value),
                        match.Groups[5].Value == "1" ? ByteOrder.Intel : ByteOrder.Motorola,
                        match.Groups[6].Value == "-" ? DataFormat.Signed : DataFormat.Unsigned,
                        Number(match.Groups[7].Value), Number(match.Groups[8].Value), Number(match.Groups[9].Value), Number(match.Groups[10].Value),
                        match.Groups[11].Value,
                        match.Groups[12].Value.Split(new[] { ',', ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries).Where(r => r != "Vector__XXX").ToArray());
                    var multiplexer = match.Groups[2].Value;
                    if (multiplexer.Length > 0)
                    {
                        signal.MultiplexerIndicator = multiplexer;
                        var digits = new string(multiplexer.Where(char.IsDigit).ToArray());
                        signal.MultiplexerSwitchValue = digits.Length > 0 ? uint.Parse(digits) : 0;
                    }
                    message.Signals.Add(signal);
                }
                else if ((match = ValueTypeLine.Match(line)).Success && messages.TryGetValue(uint.Parse(match.Groups[1].Value), out var owner))
                {
                    var valueType = match.Groups[3].Value;
                    foreach (var signal in owner.Signals.OfType<CanFdSignal>().Where(s => s.SignalName == match.Groups[2].Value))
                    {
                        signal.ValueType = valueType == "1" ? DataFormat.Single : valueType == "2" ? DataFormat.Double : signal.ValueType;
                    }
                }
                else if ((match = AttributeLine.Match(line)).Success)
                {
                    var kind = match.Groups[1].Value;
                    var name = match.Groups[3].Value;
                    var value = match.Groups[5].Value.Trim('"');
                    if (name == "BusType" && (kind.Length == 0 || (kind == "DEF_DEF_" && busType == null)))
                    {
                        busType = value;
                    }
                    else if (name == "VFrameFormat" && kind == "DEF_")
                    {
                        frameFormats = Regex.Matches(match.Groups[5].Value, @"""([^""]*)""").Select(m => m.Groups[1].Value).ToList();
                    }
                    else if (name == "VFrameFormat")
                    {
                        var index = int.TryParse(value, out var number) ? number : frameFormats.IndexOf(value);
                        file.IsCanFd |= index >= 0 && (index < frameFormats.Count ? frameFormats[index].Contains("CAN_FD") : index >= 14);
                    }
                }
            }

            file.IsCanFd |= string.Equals(busType, "CAN FD", StringComparison.OrdinalIgnoreCase);
            return file;
        }

        private static double Number(string text) => double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

        private string ReadText()
        {
            var bytes = File.ReadAllBytes(filename);
            try
            {
                return new UTF8Encoding(false, true).GetString(bytes);
            }
            catch (DecoderFallbackException)
            {
                return Encoding.Latin1.GetString(bytes);
            }
        }
    }
}
