// Stand-in for Melmevo.Core's Maths and ValueIs: compares two doubles within a tolerance.
using System;

namespace Melmevo.Core
{
    public enum ValueIs
    {
        LessThan,
        Equal,
        GreaterThan,
        EqualTo = Equal
    }

    public static class Maths
    {
        public static ValueIs Compare(double value, double other, double tolerance = 1e-11)
        {
            if (Math.Abs(value - other) <= tolerance)
            {
                return ValueIs.Equal;
            }
            return value < other ? ValueIs.LessThan : ValueIs.GreaterThan;
        }
    }
}
