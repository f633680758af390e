/*
 * Pairs a UnitCategory with its localised name and a list of UnitAdapter entries, built only
 * through Create. The list is stored as passed rather than copied, so later changes made to it by
 * the caller show up here.
 */
using System.Collections.Generic;
using CanGatewaySetup.Enums;
using Melmevo.Core;

namespace CanGatewaySetup.Classes
{
    public class UnitCategoryAdapter
    {
        private UnitCategoryAdapter(UnitCategory unitCategory, List<UnitAdapter> units)
        {
            Category = unitCategory;
            Name = unitCategory.LocalisedString(false);
            Units = units;
        }
        public static UnitCategoryAdapter Create(UnitCategory unitCategory, List<UnitAdapter> units)
        {
            return new UnitCategoryAdapter(unitCategory, units);
        }

        public UnitCategory Category { get; }
        public string Name { get; }
        public List<UnitAdapter> Units { get; }
    }
}
