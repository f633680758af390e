// Stand-in for Melmevo.FileRoutines.Can_Fd_Files' CanFdDbcFileWriter: writes an ICanFdFile as DBC text.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.FileRoutines.Can_Fd_Files
{
    public class CanFdDbcFileWriter
    {
        private const string NoNode = "Vector__XXX";
        private readonly ICanFdFile canFdFile;

        public CanFdDbcFileWriter(ICanFdFile canFdFile)
        {
            this.canFdFile = canFdFile;
        }

        public int MaximumCIdentifierLength => 32;

        public bool IsValidCIdentifier(string text)
        {
            return text != null && text.Length <= MaximumCIdentifierLength && Regex.IsMatch(text, "^[A-Za-z_][A-Za-z0-9_]*$");
        }

        public void Save(string filename)
        {
            File.WriteAllText(filename, CreateText(), Encoding.Latin1);
        }

        public string Save(MemoryStream memoryStream)
        {
            var text = CreateText();
            var bytes = Encoding.Latin1.GetBytes(text);
            memoryStream.Write(bytes, 0, bytes.Length);
            return text;
        }

        private static string Identifier(string name) => Regex.Replace(name ?? string.Empty, "[^A-Za-z0-9_]", "_");

        private static string Number(double value) => value.ToString(CultureInfo.InvariantCulture);

        private static uint FileId(ICanFdMessage message) => message.IsExtended ? message.MessageId | 0x80000000 : message.MessageId;

        private string CreateText()
        {
            var text = new StringBuilder();
            var nodes = canFdFile.Messages.SelectMany(m => m.Signals).SelectMany(s => s.Receivers ?? new string[0]).Distinct();
            text.Append("VERSION \"\"\r\n\r\nNS_ :\r\n\tBA_DEF_\r\n\tBA_DEF_DEF_\r\n\tBA_\r\n\tSIG_VALTYPE_\r\n\r\nBS_:\r\n\r\n");
            text.Append($"BU_: {string.Join(" ", nodes)}\r\n\r\n");
            foreach (var message in canFdFile.Messages)
            {
                text.Append($"BO_ {FileId(message)} {Identifier(message.MessageName)}: {message.MessageSize} {NoNode}\r\n");
                foreach (var signal in message.Signals)
                {
                    var multiplexer = string.IsNullOrWhiteSpace(signal.MultiplexerIndicator) ? string.Empty : signal.MultiplexerIndicator.Trim() + " ";
                    var byteOrder = signal.ByteOrder == ByteOrder.Intel ? 1 : 0;
                    var sign = signal.ValueType == DataFormat.Signed || signal.ValueType == DataFormat.PseudoSigned ? "-" : "+";
                    var receivers = signal.Receivers != null && signal.Receivers.Any() ? string.Join(",", signal.Receivers) : NoNode;
                    text.Append($" SG_ {Identifier(signal.SignalName)} {multiplexer}: {signal.StartBit}|{signal.SignalSize}@{byteOrder}{sign}" +
                        $" ({Number(signal.Factor)},{Number(signal.Offset)}) [{Number(signal.Minimum)}|{Number(signal.Maximum)}] \"{signal.Unit}\" {receivers}\r\n");
                }
                text.Append("\r\n");
            }

            text.Append("\r\nBA_DEF_ \"BusType\" STRING ;\r\n");
            if (canFdFile.IsCanFd)
            {
                text.Append("BA_DEF_ BO_ \"VFrameFormat\" ENUM \"StandardCAN\",\"ExtendedCAN\",\"reserved\",\"reserved\",\"reserved\",\"reserved\",\"reserved\",\"reserved\",\"reserved\",\"reserved\",\"reserved\",\"reserved\",\"reserved\",\"reserved\",\"StandardCAN_FD\",\"ExtendedCAN_FD\";\r\n");
            }
            text.Append($"BA_DEF_DEF_ \"BusType\" \"CAN\";\r\nBA_ \"BusType\" \"{(canFdFile.IsCanFd ? "CAN FD" : "CAN")}\";\r\n");
            if (canFdFile.IsCanFd)
            {
                foreach (var message in canFdFile.Messages)
                {
                    text.Append($"BA_ \"VFrameFormat\" BO_ {FileId(message)} {(message.IsExtended ? 15 : 14)};\r\n");
                }
            }
            foreach (var message in canFdFile.Messages)
            {
                foreach (var signal in message.Signals.Where(s => s.ValueType == DataFormat.Single || s.ValueType == DataFormat.Double))
                {
                    text.Append($"SIG_VALTYPE_ {FileId(message)} {Identifier(signal.SignalName)} : {(signal.ValueType == DataFormat.Single ? 1 : 2)};\r\n");
                }
            }
            return text.ToString();
        }
    }
}
