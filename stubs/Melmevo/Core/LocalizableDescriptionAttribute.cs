// Stand-in for Melmevo.Core's LocalizableDescriptionAttribute: a description read from a generated resource class.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Melmevo.Core
{
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly string resourceKey;
        private readonly Type resourceType;

        public LocalizableDescriptionAttribute(string resourceKey, Type resourceType)
        {
            this.resourceKey = resourceKey;
            this.resourceType = resourceType;
        }

        public override string Description
        {
            get
            {
                var property = resourceType?.GetProperty(resourceKey, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                return property?.GetValue(null) as string ?? resourceKey;
            }
        }
    }
}
