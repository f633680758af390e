/*
 * Wraps a Units value with its localised display name, computed once in the private constructor;
 * instances come only from Create.
 */
using CanGatewaySetup.Enums;
using Melmevo.Core;

namespace CanGatewaySetup.Classes
{
    public class UnitAdapter
    {
        private UnitAdapter(Units unit)
        {
            Unit = unit;
            Name = unit.LocalisedString(false);
        }
        public static UnitAdapter Create(Units unit)
        {
           return new UnitAdapter(unit);
        }
        public Units Unit { get; }
        public string Name { get; }
    }
}
