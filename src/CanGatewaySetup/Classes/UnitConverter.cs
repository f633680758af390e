/*
 * Turns two free-text unit names into a conversion record. Each name is lowercased and matched
 * against a table of spellings to get a Units value, with Units.Custom when nothing matches, and
 * the ordered pair is then looked up in a table of prebuilt UnitConversion entries. Both tables
 * are filled in the constructor and only read afterwards. Convert records on the returned record
 * whether each name was recognised and whether a direct entry existed. SetUnitCategories uses the
 * same name matching, then reads each unit's UnitCategoryAttribute through reflection to set the
 * two category properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CanGatewaySetup.Enums;
using Melmevo.Core;

namespace CanGatewaySetup.Classes
{
    /// <summary>
    /// Describes different unit conversions
    /// Uses a pair of units as the key of the conversion lookup.
    /// </summary>
    public class UnitConverter
    {
        /// <summary>
        /// Directed table keyed by (from, to): each direction of a pair is its own entry, and no
        /// key has the same unit on both sides, so converting a unit to itself finds nothing and is
        /// reported invalid. Dictionary.Add throws on a repeated key, so adding a pair that already
        /// exists makes the constructor fail.
        /// </summary>
        private readonly Dictionary<(Units, Units), UnitConversion> lookup = new Dictionary<(Units, Units), UnitConversion>();
        /// <summary>
        /// Maps lowercase unit text to a Units value. Sanitise lowercases its input before looking
        /// here, so a key stored with upper-case letters could never be matched.
        /// </summary>
        private readonly Dictionary<string, Units> textToUnitsDictionary = new Dictionary<string, Units>();

        /// <summary>
        /// Any duplicate key in either table makes construction throw, so no converter can be
        /// created until the duplicate is removed.
        /// </summary>
        public UnitConverter()
        {
            MakeTextToSymbolDictionary();
            
            // Acceleration group. Every entry passes its factor first and 0, 1, 0 for the rest;
            // only the two temperature entries below pass anything else in the last three
            // arguments.
            lookup.Add((Units.FeetPerSecondSquared, Units.GUnits), 
                UnitConversion.Create(0.0311M, 0, 1, 0));
            lookup.Add((Units.FeetPerSecondSquared, Units.MetresPerSecondSquared), 
                UnitConversion.Create(0.3048M, 0, 1, 0));
            lookup.Add((Units.GUnits, Units.FeetPerSecondSquared), 
                UnitConversion.Create(32.15434084M, 0, 1, 0));
            lookup.Add((Units.GUnits, Units.MetresPerSecondSquared), 
                UnitConversion.Create(9.80665M, 0, 1, 0));
            lookup.Add((Units.MetresPerSecondSquared, Units.FeetPerSecondSquared), 
                UnitConversion.Create(3.280839895M, 0, 1, 0));
            lookup.Add((Units.MetresPerSecondSquared, Units.GUnits), 
                UnitConversion.Create(0.1019716213M, 0, 1, 0));

            // Plain angle and angular acceleration share the same two factors, 57.2958 one way and
            // 0.0174533 the other.
            lookup.Add((Units.Radians, Units.Degrees), 
                UnitConversion.Create(57.2958M, 0, 1, 0));
            lookup.Add((Units.Degrees, Units.Radians), 
                UnitConversion.Create(0.0174533M, 0, 1, 0));
            lookup.Add((Units.RadiansPerSecondSquared, Units.DegreesPerSecondSquared), 
                UnitConversion.Create(57.2958M, 0, 1, 0));
            lookup.Add((Units.DegreesPerSecondSquared, Units.RadiansPerSecondSquared), 
                UnitConversion.Create(0.0174533M, 0, 1, 0));

            // Angular speed: each of the three units has a direct entry to the other two.
            // RevolutionsPerMinute to DegreesPerSecond is 6 and the reverse is 0.1666666667, whose
            // product is 1.0000000002, so a round trip through both entries can drift in the last
            // digits.
            lookup.Add((Units.DegreesPerSecond, Units.RadiansPerSecond), 
                UnitConversion.Create(0.0174533M, 0, 1, 0));
            lookup.Add((Units.DegreesPerSecond, Units.RevolutionsPerMinute),
                UnitConversion.Create(0.1666666667M, 0, 1, 0));

            lookup.Add((Units.RadiansPerSecond, Units.DegreesPerSecond), 
                UnitConversion.Create(57.2958M, 0, 1, 0));
            lookup.Add((Units.RadiansPerSecond, Units.RevolutionsPerMinute), 
                UnitConversion.Create(9.549297M, 0, 1, 0));

            lookup.Add((Units.RevolutionsPerMinute, Units.DegreesPerSecond), 
                UnitConversion.Create(6M, 0, 1, 0));
            lookup.Add((Units.RevolutionsPerMinute, Units.RadiansPerSecond), 
                UnitConversion.Create(0.1047197506M, 0, 1, 0));

            // Length group: six units, each with a direct entry to the other five, giving thirty
            // entries. Convert never chains two entries, so every pair a caller needs must be
            // listed explicitly.
            lookup.Add((Units.Feet, Units.Kilometres), 
                UnitConversion.Create(0.0003048M, 0, 1, 0));
            // Reverse factors are typed separately rather than derived. Here 0.3048 and the
            // metres-to-feet value 3.28084 multiply to 1.000000032, so they are rounded rather
            // than exact inverses.
            lookup.Add((Units.Feet, Units.Metres), 
                UnitConversion.Create(0.3048M, 0, 1, 0));
            lookup.Add((Units.Feet, Units.Miles), 
                UnitConversion.Create(0.000189394M, 0, 1, 0));
            lookup.Add((Units.Feet, Units.Millimetres), 
                UnitConversion.Create(304.8M, 0, 1, 0));
            lookup.Add((Units.Feet, Units.NauticalMiles), 
                UnitConversion.Create(0.000164579M, 0, 1, 0));

            lookup.Add((Units.Kilometres, Units.Feet), 
                UnitConversion.Create(3280.84M, 0, 1, 0));
            lookup.Add((Units.Kilometres, Units.Metres), 
                UnitConversion.Create(1000M, 0, 1, 0));
            lookup.Add((Units.Kilometres, Units.Miles), 
                UnitConversion.Create(0.621371M, 0, 1, 0));
            lookup.Add((Units.Kilometres, Units.Millimetres), 
                UnitConversion.Create(1000000M, 0, 1, 0));
            lookup.Add((Units.Kilometres, Units.NauticalMiles), 
                UnitConversion.Create(0.539957M, 0, 1, 0));

            lookup.Add((Units.Metres, Units.Feet), 
                UnitConversion.Create(3.28084M, 0, 1, 0));
            lookup.Add((Units.Metres, Units.Kilometres), 
                UnitConversion.Create(0.001M, 0, 1, 0));
            lookup.Add((Units.Metres, Units.Miles), 
                UnitConversion.Create(0.000621371M, 0, 1, 0));
            lookup.Add((Units.Metres, Units.Millimetres), 
                UnitConversion.Create(1000M, 0, 1, 0));
            lookup.Add((Units.Metres, Units.NauticalMiles), 
                UnitConversion.Create(0.000539957M, 0, 1, 0));

            lookup.Add((Units.Miles, Units.Feet), 
                UnitConversion.Create(5280M, 0, 1, 0));
            lookup.Add((Units.Miles, Units.Kilometres), 
                UnitConversion.Create(1.60934M, 0, 1, 0));
            lookup.Add((Units.Miles, Units.Metres), 
                UnitConversion.Create(1609.34M, 0, 1, 0));
            lookup.Add((Units.Miles, Units.Millimetres), 
                UnitConversion.Create(1609340M, 0, 1, 0));
            lookup.Add((Units.Miles, Units.NauticalMiles), 
                UnitConversion.Create(0.868976M, 0, 1, 0));

            lookup.Add((Units.Millimetres, Units.Feet), 
                UnitConversion.Create(0.00328084M, 0, 1, 0));
            lookup.Add((Units.Millimetres, Units.Kilometres), 
                UnitConversion.Create(0.000001M, 0, 1, 0));
            lookup.Add((Units.Millimetres, Units.Metres), 
                UnitConversion.Create(0.001M, 0, 1, 0));
            lookup.Add((Units.Millimetres, Units.Miles), 
                UnitConversion.Create(0.00000062137M, 0, 1, 0));
            lookup.Add((Units.Millimetres, Units.NauticalMiles), 
                UnitConversion.Create(0.00000053996M, 0, 1, 0));

            lookup.Add((Units.NauticalMiles, Units.Feet), 
                UnitConversion.Create(6076.12M, 0, 1, 0));
            lookup.Add((Units.NauticalMiles, Units.Kilometres), 
                UnitConversion.Create(1.852M, 0, 1, 0));
            lookup.Add((Units.NauticalMiles, Units.Metres), 
                UnitConversion.Create(1852M, 0, 1, 0));
            lookup.Add((Units.NauticalMiles, Units.Miles), 
                UnitConversion.Create(1.15078M, 0, 1, 0));
            lookup.Add((Units.NauticalMiles, Units.Millimetres), 
                UnitConversion.Create(1852000M, 0, 1, 0));
            
            // Per minute to per hour
            lookup.Add((Units.ImperialGallonsPerMinute, Units.LitresPerHour), 
                UnitConversion.Create(272.7654M, 0, 1, 0));
            // Only these three flow units have entries, and each is joined directly to the other
            // two. The factors fold the minute-to-hour change into the volume change.
            lookup.Add((Units.ImperialGallonsPerMinute, Units.UsGallonsPerMinute), 
                UnitConversion.Create(1.20095M, 0, 1, 0));
            lookup.Add((Units.LitresPerHour, Units.ImperialGallonsPerMinute), 
                UnitConversion.Create(0.003666154M, 0, 1, 0));
            lookup.Add((Units.LitresPerHour, Units.UsGallonsPerMinute), 
                UnitConversion.Create(0.004402866667M, 0, 1, 0));
            lookup.Add((Units.UsGallonsPerMinute, Units.ImperialGallonsPerMinute), 
                UnitConversion.Create(0.832674M, 0, 1, 0));
            lookup.Add((Units.UsGallonsPerMinute, Units.LitresPerHour), 
                UnitConversion.Create(227.1246M, 0, 1, 0));
            
            // 3_600_000 uses digit separators and equals 3600 × 1000. The reverse,
            // 0.0000002777777778, is 1/3,600,000 rounded to ten significant digits.
            lookup.Add((Units.Hours, Units.Milliseconds), 
                UnitConversion.Create(3_600_000, 0, 1, 0));
            lookup.Add((Units.Hours, Units.Seconds), 
                UnitConversion.Create(3600, 0, 1, 0));
            lookup.Add((Units.Milliseconds, Units.Hours), 
                UnitConversion.Create(0.0000002777777778M, 0, 1, 0));
            lookup.Add((Units.Milliseconds, Units.Seconds), 
                UnitConversion.Create(0.001M, 0, 1, 0));
            lookup.Add((Units.Seconds, Units.Hours), 
                UnitConversion.Create(0.0002777777778M, 0, 1, 0));
            lookup.Add((Units.Seconds, Units.Milliseconds), 
                UnitConversion.Create(1000, 0, 1, 0));

            // Pressure group: five units, each joined to the other four, giving twenty entries.
            lookup.Add((Units.Atmospheres, Units.Bar), 
                UnitConversion.Create(1.01325M, 0, 1, 0));
            lookup.Add((Units.Atmospheres, Units.KiloPascals), 
                UnitConversion.Create(101.325M, 0, 1, 0));
            lookup.Add((Units.Atmospheres, Units.Millibar), 
                UnitConversion.Create(1013, 0, 1, 0));
            lookup.Add((Units.Atmospheres, Units.PoundsPerSquareInch), 
                UnitConversion.Create(14.6959M, 0, 1, 0));

            lookup.Add((Units.Bar, Units.Atmospheres), 
                UnitConversion.Create(0.986923M, 0, 1, 0));
            lookup.Add((Units.Bar, Units.KiloPascals), 
                UnitConversion.Create(100, 0, 1, 0));
            lookup.Add((Units.Bar, Units.Millibar), 
                UnitConversion.Create(1000, 0, 1, 0));
            lookup.Add((Units.Bar, Units.PoundsPerSquareInch), 
                UnitConversion.Create(14.50377439M, 0, 1, 0)); 

            lookup.Add((Units.KiloPascals, Units.Atmospheres), 
                UnitConversion.Create(0.00986923M, 0, 1, 0));
            lookup.Add((Units.KiloPascals, Units.Bar), 
                UnitConversion.Create(0.01M, 0, 1, 0));
            lookup.Add((Units.KiloPascals, Units.Millibar), 
                UnitConversion.Create(10M, 0, 1, 0));
            lookup.Add((Units.KiloPascals, Units.PoundsPerSquareInch), 
                UnitConversion.Create(0.1450377439M, 0, 1, 0));
            
            lookup.Add((Units.Millibar, Units.Atmospheres), 
                UnitConversion.Create(0.000986923M, 0, 1, 0));
            lookup.Add((Units.Millibar, Units.Bar), 
                UnitConversion.Create(0.001M, 0, 1, 0));
            lookup.Add((Units.Millibar, Units.KiloPascals), 
                UnitConversion.Create(0.1M, 0, 1, 0));
            lookup.Add((Units.Millibar, Units.PoundsPerSquareInch), 
                UnitConversion.Create(0.01450377439M, 0, 1, 0));

            lookup.Add((Units.PoundsPerSquareInch, Units.Atmospheres), 
                UnitConversion.Create(0.068046M, 0, 1, 0));
            lookup.Add((Units.PoundsPerSquareInch, Units.Bar), 
                UnitConversion.Create(0.06894757M, 0, 1, 0));
            lookup.Add((Units.PoundsPerSquareInch, Units.KiloPascals), 
                UnitConversion.Create(6.89476M, 0, 1, 0));
            lookup.Add((Units.PoundsPerSquareInch, Units.Millibar), 
                UnitConversion.Create(68.94757M, 0, 1, 0)); 
            
            // Speed group: five units, each joined to the other four. The knots and
            // kilometres-per-hour factors 1.852 and 0.539957 match the nautical-mile and kilometre
            // length entries. The mph factors 1.60934 and 0.621371 likewise match miles and
            // kilometres.
            lookup.Add((Units.FeetPerSecond, Units.KilometresPerHour), 
                UnitConversion.Create(1.09728M, 0, 1, 0));
            lookup.Add((Units.FeetPerSecond, Units.Knots), 
                UnitConversion.Create(0.592484M, 0, 1, 0));
            lookup.Add((Units.FeetPerSecond, Units.MetresPerSecond), 
                UnitConversion.Create(0.3048M, 0, 1, 0));
            lookup.Add((Units.FeetPerSecond, Units.MilesPerHour), 
                UnitConversion.Create(0.681818M, 0, 1, 0));

            lookup.Add((Units.KilometresPerHour, Units.FeetPerSecond), 
                UnitConversion.Create(0.911344M, 0, 1, 0));
            lookup.Add((Units.KilometresPerHour, Units.Knots), 
                UnitConversion.Create(0.539957M, 0, 1, 0));
            lookup.Add((Units.KilometresPerHour, Units.MetresPerSecond), 
                UnitConversion.Create(0.277778M, 0, 1, 0));
            lookup.Add((Units.KilometresPerHour, Units.MilesPerHour), 
                UnitConversion.Create(0.621371M, 0, 1, 0));

            lookup.Add((Units.Knots, Units.FeetPerSecond), 
                UnitConversion.Create(1.68781M, 0, 1, 0));
            lookup.Add((Units.Knots, Units.KilometresPerHour), 
                UnitConversion.Create(1.852M, 0, 1, 0));
            lookup.Add((Units.Knots, Units.MetresPerSecond), 
                UnitConversion.Create(0.514444M, 0, 1, 0));
            lookup.Add((Units.Knots, Units.MilesPerHour), 
                UnitConversion.Create(1.15078M, 0, 1, 0));

            lookup.Add((Units.MetresPerSecond, Units.FeetPerSecond), 
                UnitConversion.Create(3.28084M, 0, 1, 0));
            lookup.Add((Units.MetresPerSecond, Units.KilometresPerHour), 
                UnitConversion.Create(3.6M, 0, 1, 0));
            lookup.Add((Units.MetresPerSecond, Units.Knots), 
                UnitConversion.Create(1.94384M, 0, 1, 0));
            lookup.Add((Units.MetresPerSecond, Units.MilesPerHour), 
                UnitConversion.Create(2.23694M, 0, 1, 0));

            lookup.Add((Units.MilesPerHour, Units.FeetPerSecond), 
                UnitConversion.Create(1.467M, 0, 1, 0));
            lookup.Add((Units.MilesPerHour, Units.KilometresPerHour), 
                UnitConversion.Create(1.60934M, 0, 1, 0));
            lookup.Add((Units.MilesPerHour, Units.Knots), 
                UnitConversion.Create(0.868976M, 0, 1, 0));
            lookup.Add((Units.MilesPerHour, Units.MetresPerSecond), 
                UnitConversion.Create(0.44704M, 0, 1, 0));

            {
                // 18 / 10m divides an int by a decimal, so 18 is promoted and the constant is
                // exactly 1.8. Without the m suffix, integer division would give 1. The braces
                // only limit the constant's scope to these two entries.
                const decimal scaleFactor = 18 / 10m;
                // Celsius to Fahrenheit passes the 1.8 factor first and 32 second, with 1 and 0
                // after.
                lookup.Add((Units.DegreesCelsius, Units.DegreesFahrenheit),
                           UnitConversion.Create(scaleFactor, 32, 1, 0));
                // The reverse does not reuse 1.8. It passes 1 first, -32 second, and 0.5555555556
                // third, which is 5/9 rounded to ten significant digits.
                lookup.Add((Units.DegreesFahrenheit, Units.DegreesCelsius),
                           UnitConversion.Create(1, -32, 0.5555555556m, 0));
            }

            // 0.7374631268 is 1/1.356 to ten significant digits, so these two torque entries are
            // reciprocals up to that rounding.
            lookup.Add((Units.NewtonMetres, Units.PoundFoot),
                       UnitConversion.Create(0.7374631268m, 0, 1, 0));
            lookup.Add((Units.PoundFoot, Units.NewtonMetres),
                       UnitConversion.Create(1.356m, 0, 1, 0));

            // Voltage is the only electrical pair here. Amps gets text aliases further down but no
            // entries, so any conversion involving it is reported invalid.
            lookup.Add((Units.Millivolts, Units.Volts),
                       UnitConversion.Create(0.001m, 0, 1, 0));
            lookup.Add((Units.Volts, Units.Millivolts),
                       UnitConversion.Create(1000, 0, 1, 0));

            // Volume group: five units, each joined to the other four, giving twenty entries.
            lookup.Add((Units.CubicInches, Units.CubicMillimetres),
                       UnitConversion.Create(16387.1m, 0, 1, 0));
            lookup.Add((Units.CubicInches, Units.ImperialGallons),
                       UnitConversion.Create(0.00360465m, 0, 1, 0));
            // 16387.1m/1000000 is a decimal constant expression equal to 0.0163871. It is the
            // cubic-millimetre factor divided by a million, matching the Litres to
            // CubicMillimetres factor of 1000000.
            lookup.Add((Units.CubicInches, Units.Litres),
                       UnitConversion.Create(16387.1m/1000000, 0, 1, 0));
            lookup.Add((Units.CubicInches, Units.UsGallons),
                       UnitConversion.Create(0.004329m, 0, 1, 0));

            lookup.Add((Units.CubicMillimetres, Units.CubicInches),
                       UnitConversion.Create(0.000061024m, 0, 1, 0));
            lookup.Add((Units.CubicMillimetres, Units.ImperialGallons),
                       UnitConversion.Create(0.00000021997m, 0, 1, 0));
            lookup.Add((Units.CubicMillimetres, Units.Litres),
                       UnitConversion.Create(0.000001m, 0, 1, 0));
            lookup.Add((Units.CubicMillimetres, Units.UsGallons),
                       UnitConversion.Create(0.000000264172m, 0, 1, 0));

            lookup.Add((Units.ImperialGallons, Units.CubicInches),
                       UnitConversion.Create(277.419m, 0, 1, 0));
            lookup.Add((Units.ImperialGallons, Units.CubicMillimetres),
                       UnitConversion.Create(4546090, 0, 1, 0));
            lookup.Add((Units.ImperialGallons, Units.Litres),
                       UnitConversion.Create(4.54609m, 0, 1, 0));
            lookup.Add((Units.ImperialGallons, Units.UsGallons),
                       UnitConversion.Create(1.20095m, 0, 1, 0));

            lookup.Add((Units.Litres, Units.CubicInches),
                       UnitConversion.Create(61.0237m, 0, 1, 0));
            lookup.Add((Units.Litres, Units.CubicMillimetres),
                       UnitConversion.Create(1000000, 0, 1, 0));
            lookup.Add((Units.Litres, Units.ImperialGallons),
                       UnitConversion.Create(0.219969M, 0, 1, 0));
            lookup.Add((Units.Litres, Units.UsGallons),
                       UnitConversion.Create(0.264172M, 0, 1, 0));

            // 231 here and 0.004329 for the reverse multiply to 0.999999, another pair of rounded
            // reciprocals.
            lookup.Add((Units.UsGallons, Units.CubicInches),
                       UnitConversion.Create(231, 0, 1, 0));
            lookup.Add((Units.UsGallons, Units.CubicMillimetres),
                       UnitConversion.Create(3785000, 0, 1, 0));
            lookup.Add((Units.UsGallons, Units.ImperialGallons),
                       UnitConversion.Create(0.832674m, 0, 1, 0));
            lookup.Add((Units.UsGallons, Units.Litres),
                       UnitConversion.Create(3.78541M, 0, 1, 0));
        }

        /// <summary>
        /// Gets or sets the unit category to convert from.
        /// </summary>
        public UnitCategory FromUnitCategory { get; set; }

        /// <summary>
        /// Gets or sets the unit to convert from.
        /// </summary>
        public Units FromUnit { get; set; }

        /// <summary>
        /// Gets or sets the unit category to convert to.
        /// </summary>
        public UnitCategory ToUnitCategory { get; set; }
        
        /// <summary>
        /// Gets or sets the unit to convert to.
        /// </summary>
        public Units ToUnit { get; set; }

        /// <summary>
        /// Finds the enum field whose name matches the value and reads its UnitCategoryAttribute.
        /// </summary>
        UnitCategoryAttribute GetCategoryAttribute(Units units)
        {
            // The type is always the Units enum, since the parameter is that enum.
            var type = units.GetType();
            var name = units.ToString();
            // GetCustomAttribute returns null when the field carries no UnitCategoryAttribute. An
            // undefined numeric value would turn into digits that name no member, making First
            // throw InvalidOperationException. Values from Sanitise are always defined members.
            return type.GetMember(name).First().GetCustomAttribute<UnitCategoryAttribute>();
        }

        /// <summary>
        /// Convert from one unit to another
        /// </summary>
        /// <param name="fromUnits">The unit to convert from</param>
        /// <param name="toUnits">The unit to convert to</param>
        /// <returns>The name of the new unit, and the scaling functions</returns>
        public UnitConversion Convert(string fromUnits, string toUnits)
        {
            // Both names go through Sanitise, so matching ignores case and unknown text becomes
            // Units.Custom, which is what the recognised flags compare against.
            var fromSanitised = Sanitise(fromUnits);
            var inputRecognised = fromSanitised != Units.Custom;
            var toSanitised = Sanitise(toUnits);
            var outputRecognised = toSanitised != Units.Custom;
            // Only the exact ordered pair is tried; no reverse or chained lookup happens. For
            // example, "sec" and "hr" map to Seconds and Hours and hit the 0.0002777777778 entry.
            // "kph" and "mb" are both recognised but have no pair, so the result is invalid.
            var validConversionExists = lookup.TryGetValue((fromSanitised, toSanitised), out var result);

            if (!validConversionExists)
            {
                // A miss replaces the default left by TryGetValue with UnitConversion.Empty(), so
                // the flags below are written onto that record instead.
                result = UnitConversion.Empty();
            }
            // The three flags are independent. No key contains Units.Custom, so an unknown name on
            // either side forces IsValid false, while the other side can still report recognised.
            result.InputRecognised = inputRecognised;
            result.OutputRecognised = outputRecognised;
            result.IsValid = validConversionExists;
            return result;
        }

        /// <summary>
        /// Sets the unit categories from the unit text.
        /// </summary>
        /// <param name="fromUnitsText">Units of the value on.</param>
        /// <param name="toUnitsText">Units to convert the value to.</param>
        public void SetUnitCategories(string fromUnitsText, string toUnitsText)
        {
            // Uses the same case-insensitive matching as Convert, so unrecognised text becomes
            // Units.Custom and its category comes from whatever attribute that member carries.
            var fromUnit = Sanitise(fromUnitsText);
            var toUnit = Sanitise(toUnitsText);
            // If a unit's member lacks UnitCategoryAttribute, GetCategoryAttribute returns null
            // and reading Category throws NullReferenceException. When only the second unit fails,
            // FromUnitCategory is already updated while ToUnitCategory keeps its old value.
            FromUnitCategory = GetCategoryAttribute(fromUnit).Category;
            ToUnitCategory = GetCategoryAttribute(toUnit).Category;
        }

        /// <summary>
        /// Takes in a unit as text eg "mph" and sanitises it into a unit to allow easy checking
        /// within the conversion lookup.
        /// </summary>
        /// <param name="unitName">The localised text of the unit</param>
        /// <returns>the normalised unit to lookup</returns>
        Units Sanitise(string unitName)
        {
            // Lowercases with the invariant culture, so matching does not depend on the current
            // culture. A null name throws NullReferenceException from ToLowerInvariant. The text
            // is not trimmed, so surrounding spaces prevent a match and yield Units.Custom.
            return !textToUnitsDictionary.TryGetValue(unitName.ToLowerInvariant(), out var unit) 
                ? Units.Custom 
                : unit;
        }

        void MakeTextToSymbolDictionary()
        {
            // Every enum value except Custom gets its localised text as a key, and no alias below
            // maps to Custom. Custom can therefore only come out of Sanitise as the no-match
            // fallback.
            var validUnits = Enum.GetValues(typeof(Units))
                                 .Cast<Units>()
                                 .Where(u => u != Units.Custom);
            // Keys are the lowercased text LocalisedString returns when the converter is built.
            // Add throws if two units share the same lowercased text, or if a later alias repeats
            // one of these keys, so new aliases must differ from every localised name.
            validUnits.ToList().ForEach(u => textToUnitsDictionary.Add(u.LocalisedString().ToLowerInvariant(), u));
            // Hand-written spellings follow, stored exactly as written. Several contain non-ASCII
            // or replacement characters and match only input holding those exact characters.
            textToUnitsDictionary.Add("�", Units.Degrees);
            textToUnitsDictionary.Add("% full", Units.Percentage);
            textToUnitsDictionary.Add("�/s", Units.DegreesPerSecond);
            textToUnitsDictionary.Add("?/s", Units.DegreesPerSecond);
            textToUnitsDictionary.Add("?c", Units.DegreesCelsius);
            textToUnitsDictionary.Add("1/min", Units.RevolutionsPerMinute);
            textToUnitsDictionary.Add("1rev/min", Units.RevolutionsPerMinute);
            textToUnitsDictionary.Add("ã‚â°", Units.Degrees);
            textToUnitsDictionary.Add("ã‚â°/s", Units.DegreesPerSecond);
            textToUnitsDictionary.Add("ã‚â°c", Units.DegreesCelsius);
            textToUnitsDictionary.Add("â°", Units.Degrees);
            textToUnitsDictionary.Add("â°/s", Units.DegreesPerSecond);
            textToUnitsDictionary.Add("â°c", Units.DegreesCelsius);
            // The bare letter "c", in either case, resolves to DegreesCelsius, so it is always
            // treated as a temperature.
            textToUnitsDictionary.Add("c", Units.DegreesCelsius);
            textToUnitsDictionary.Add("cu in", Units.CubicInches);
            textToUnitsDictionary.Add("cu mm", Units.CubicMillimetres);
            textToUnitsDictionary.Add("deg c", Units.DegreesCelsius);
            textToUnitsDictionary.Add("deg", Units.Degrees);
            textToUnitsDictionary.Add("deg. c", Units.DegreesCelsius);
            textToUnitsDictionary.Add("deg. celsius", Units.DegreesCelsius);
            textToUnitsDictionary.Add("deg.", Units.Degrees);
            textToUnitsDictionary.Add("deg./s", Units.DegreesPerSecond);
            textToUnitsDictionary.Add("deg._c", Units.DegreesCelsius);
            textToUnitsDictionary.Add("deg/s", Units.DegreesPerSecond);
            textToUnitsDictionary.Add("deg/sec", Units.DegreesPerSecond);
            textToUnitsDictionary.Add("deg_c", Units.DegreesCelsius);
            textToUnitsDictionary.Add("degc", Units.DegreesCelsius);
            textToUnitsDictionary.Add("degf", Units.DegreesFahrenheit);
            textToUnitsDictionary.Add("degree c", Units.DegreesCelsius);
            textToUnitsDictionary.Add("degree", Units.Degrees);
            textToUnitsDictionary.Add("degrees c", Units.DegreesCelsius);
            textToUnitsDictionary.Add("degrees celsius.", Units.DegreesCelsius);
            textToUnitsDictionary.Add("degrees", Units.Degrees);
            textToUnitsDictionary.Add("degrees/sec", Units.DegreesPerSecond);
            textToUnitsDictionary.Add("degrees/sec^2", Units.DegreesPerSecondSquared);
            textToUnitsDictionary.Add("degrees/second", Units.DegreesPerSecond);
            textToUnitsDictionary.Add("degreesc", Units.DegreesCelsius);
            // A bare "gallons" resolves to ImperialGallons, not UsGallons.
            textToUnitsDictionary.Add("gallons", Units.ImperialGallons);
            textToUnitsDictionary.Add("gs", Units.GUnits);
            textToUnitsDictionary.Add("g's", Units.GUnits);
            textToUnitsDictionary.Add("hr", Units.Hours);
            textToUnitsDictionary.Add("ï¿½", Units.Degrees);
            textToUnitsDictionary.Add("ï¿½/s", Units.DegreesPerSecond);
            textToUnitsDictionary.Add("ï¿½c", Units.DegreesCelsius);
            textToUnitsDictionary.Add("kilometerperhour", Units.KilometresPerHour);
            textToUnitsDictionary.Add("km / h", Units.KilometresPerHour);
            textToUnitsDictionary.Add("km_/_h", Units.KilometresPerHour);
            textToUnitsDictionary.Add("kmh", Units.KilometresPerHour);
            textToUnitsDictionary.Add("kpag", Units.KiloPascals);
            textToUnitsDictionary.Add("kph", Units.KilometresPerHour);
            textToUnitsDictionary.Add("liters", Units.Litres);
            textToUnitsDictionary.Add("litres/hour", Units.LitresPerHour);
            // These acceleration spellings all resolve to MetresPerSecondSquared.
            // FeetPerSecondSquared has no alias here and is matched only through its localised
            // text.
            textToUnitsDictionary.Add("m/s/s", Units.MetresPerSecondSquared);
            textToUnitsDictionary.Add("m/s?", Units.MetresPerSecondSquared);
            textToUnitsDictionary.Add("m/s^2", Units.MetresPerSecondSquared);
            textToUnitsDictionary.Add("m/s_^2", Units.MetresPerSecondSquared);
            textToUnitsDictionary.Add("m/s2", Units.MetresPerSecondSquared);
            textToUnitsDictionary.Add("m/sec^2", Units.MetresPerSecondSquared);
            textToUnitsDictionary.Add("m/sï¿½", Units.MetresPerSecondSquared);
            textToUnitsDictionary.Add("mabr", Units.Millibar);
            textToUnitsDictionary.Add("mb", Units.Millibar);
            textToUnitsDictionary.Add("meter", Units.Metres);
            textToUnitsDictionary.Add("meters", Units.Metres);
            textToUnitsDictionary.Add("miles", Units.Miles);
            textToUnitsDictionary.Add("milibar", Units.Millibar);
            textToUnitsDictionary.Add("millibar", Units.Millibar);
            textToUnitsDictionary.Add("mm_cubed", Units.CubicMillimetres);
            textToUnitsDictionary.Add("mm3", Units.CubicMillimetres);
            textToUnitsDictionary.Add("mmâ³", Units.CubicMillimetres);
            textToUnitsDictionary.Add("mmï¿½", Units.CubicMillimetres);
            // OnOff and Percentage get aliases but have no entries in the conversion table, so
            // Convert recognises them yet always reports the conversion invalid.
            textToUnitsDictionary.Add("on", Units.OnOff);
            textToUnitsDictionary.Add("on_off", Units.OnOff);
            textToUnitsDictionary.Add("onoff", Units.OnOff);
            textToUnitsDictionary.Add("percent", Units.Percentage);
            textToUnitsDictionary.Add("rad/sec", Units.RadiansPerSecond);
            textToUnitsDictionary.Add("rev/min", Units.RevolutionsPerMinute);
            textToUnitsDictionary.Add("rotational speed (deg/sec)", Units.DegreesPerSecond);
            // Four spellings of seconds are listed separately because matching is exact apart from
            // letter case; there is no plural or prefix handling.
            textToUnitsDictionary.Add("sec", Units.Seconds);
            textToUnitsDictionary.Add("second", Units.Seconds);
            textToUnitsDictionary.Add("seconds", Units.Seconds);
            textToUnitsDictionary.Add("secs", Units.Seconds);
            textToUnitsDictionary.Add("tr/min", Units.RevolutionsPerMinute);
            textToUnitsDictionary.Add("unit_minutinver", Units.RevolutionsPerMinute);
            textToUnitsDictionary.Add("volt", Units.Volts);
            textToUnitsDictionary.Add("volts", Units.Volts);
            textToUnitsDictionary.Add("volts.", Units.Volts);
            // These all map to Amps, which likewise has no conversion entries.
            textToUnitsDictionary.Add("amp", Units.Amps);
            textToUnitsDictionary.Add("amps", Units.Amps);
            textToUnitsDictionary.Add("ampere", Units.Amps);
            textToUnitsDictionary.Add("amperes", Units.Amps);
        }
    }
}
