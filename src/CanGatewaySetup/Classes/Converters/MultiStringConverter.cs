using System;
using System.Collections.Generic;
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
            if (!(value is BitWrapper bit)) return null;

            var names = from name in new List<string>(new []
            {
                $"{Resources.BitNumber} {bit.MotorolaPosition}"
            }).Concat(bit.Names) select name;

            return string.Join(Environment.NewLine, names);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
