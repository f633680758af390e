/*
 * XAML markup extension that turns the enum type given to its constructor into a sequence of
 * anonymous items, each pairing a value's integer form with its name, for use as a bound items
 * source.
 */
using System;
using System.Linq;
using System.Windows.Markup;

namespace CanGatewaySetup.Classes
{
    public class EnumItemsSourceProvider : MarkupExtension
    {
        private readonly Type type;
        
        public EnumItemsSourceProvider(Type sourceEnumType)
        {
            type = sourceEnumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Enum.GetValues(type).Cast<object>().Select(v => new { value = (int)v, text = v.ToString() });
        }
    }
}
