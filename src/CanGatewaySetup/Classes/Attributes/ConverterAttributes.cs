/*
 * Attribute that tags a target with a UnitCategory, which is read back through Category.
 */
using System;
using CanGatewaySetup.Enums;

namespace CanGatewaySetup.Classes
{
    public class UnitCategoryAttribute : Attribute
    {
        public UnitCategoryAttribute(UnitCategory category)
        {
            Category = category;
        }
        public UnitCategory Category { get; }
    }
}
