// Stand-in for Melmevo.DataSource's DataFormat: the value type of a signal, each with a localisable description.
using Melmevo.Core;

namespace Melmevo.DataSource
{
    public enum DataFormat
    {
        [LocalizableDescription(nameof(DataFormatText.Unsigned), typeof(DataFormatText))]
        Unsigned = 0,
        [LocalizableDescription(nameof(DataFormatText.Signed), typeof(DataFormatText))]
        Signed = 1,
        [LocalizableDescription(nameof(DataFormatText.PseudoSigned), typeof(DataFormatText))]
        PseudoSigned = 2,
        [LocalizableDescription(nameof(DataFormatText.Single), typeof(DataFormatText))]
        Single = 3,
        [LocalizableDescription(nameof(DataFormatText.Double), typeof(DataFormatText))]
        Double = 4,
        [LocalizableDescription(nameof(DataFormatText.Dec), typeof(DataFormatText))]
        DEC = 5
    }

    internal static class DataFormatText
    {
        public static string Unsigned => "Unsigned";

        public static string Signed => "Signed";

        public static string PseudoSigned => "Pseudo signed";

        public static string Single => "Float (32 bit)";

        public static string Double => "Double (64 bit)";

        public static string Dec => "Decimal";
    }
}
