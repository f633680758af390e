/*
 * Maps a nullable bool to a plain bool for binding, folding null into false.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace CanGatewaySetup.Classes.Converters
{
    class NullableToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var nullableValue = value as bool?;
            // Only a boxed true gives true; false, null or a non-bool value all give false.
            return (nullableValue == true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bool comes back as bool?, and anything else becomes null.
            return value as bool?;
        }
    }
}
