// Stand-in for Melmevo.Core's enum extensions: the localised text of an enum value's LocalizableDescription.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Melmevo.Core
{
    public static class EnumExtensions
    {
        public static string LocalisedString(this Enum value, bool throwIfMissing = true)
        {
            var field = value.GetType().GetField(value.ToString(), BindingFlags.Static | BindingFlags.Public);
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>(false);
            if (attribute != null)
            {
                return attribute.Description;
            }
            if (throwIfMissing)
            {
                throw new ArgumentException($"{value.GetType().Name}.{value} has no description.");
            }
            return value.ToString();
        }
    }
}
