/*
 * Turns a BitWrapper into multi-line text: first a line made of the BitNumber resource text and
 * its MotorolaPosition, then each of its Names on its own line.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using CanGatewaySetup.Properties;

namespace CanGatewaySetup.Classes.Converters
{
    public sealed class MultiStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value other than a BitWrapper, including null, yields null.
            if (!(value is BitWrapper bit)) return null;

            // E.g. position 7 with names A and B gives three lines: the BitNumber label with 7,
            // then A, then B.
            var names = new[]
            {
                $"{Resources.BitNumber} {bit.MotorolaPosition}"
            }.Concat(bit.Names);

            return string.Join(Environment.NewLine, names);
        }

        /// <summary>
        /// One-way only; converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
