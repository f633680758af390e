/*
 * Defines every unit as one enum member and tags each with two attributes: a unit category naming
 * the kind of quantity it measures, and a localizable description whose resource key is "Units_"
 * followed by the member name, looked up through the Resources type. Members are grouped by
 * category, with the categories in alphabetical order. No member sets a number, so values run from
 * 0 to 46 in declaration order, which makes the order of declaration part of each unit's identity.
 */
using CanGatewaySetup.Classes;
using CanGatewaySetup.Properties;
using Melmevo.Core;

namespace CanGatewaySetup.Enums
{
    /// <summary>
    /// Centralised location for units defined
    /// </summary>
    public enum Units
    {
        /// <summary>
        /// FeetPerSecondSquared is value 0, so it is also what default(Units) or an unassigned
        /// Units field holds.
        /// </summary>
        [UnitCategory(UnitCategory.Acceleration)]
        [LocalizableDescription("Units_FeetPerSecondSquared", typeof(Resources))]
        FeetPerSecondSquared,

        [UnitCategory(UnitCategory.Acceleration)]
        [LocalizableDescription("Units_GUnits", typeof(Resources))]
        GUnits,

        [UnitCategory(UnitCategory.Acceleration)]
        [LocalizableDescription("Units_MetresPerSecondSquared", typeof(Resources))]
        MetresPerSecondSquared,

        /// <summary>
        /// Within each category the members are mostly alphabetical, but position also fixes each
        /// number: Degrees is 3 because three acceleration units come before it.
        /// </summary>
        [UnitCategory(UnitCategory.Angle)]
        [LocalizableDescription("Units_Degrees", typeof(Resources))]
        Degrees,

        [UnitCategory(UnitCategory.Angle)]
        [LocalizableDescription("Units_Radians", typeof(Resources))]
        Radians,

        [UnitCategory(UnitCategory.AngularAcceleration)]
        [LocalizableDescription("Units_DegreesPerSecondSquared", typeof(Resources))]
        DegreesPerSecondSquared,

        [UnitCategory(UnitCategory.AngularAcceleration)]
        [LocalizableDescription("Units_RadiansPerSecondSquared", typeof(Resources))]
        RadiansPerSecondSquared,

        [UnitCategory(UnitCategory.AngularSpeed)]
        [LocalizableDescription("Units_DegreesPerSecond", typeof(Resources))]
        DegreesPerSecond,

        [UnitCategory(UnitCategory.AngularSpeed)]
        [LocalizableDescription("Units_RadiansPerSecond", typeof(Resources))]
        RadiansPerSecond,

        /// <summary>
        /// RevolutionsPerMinute sits with the degree and radian rates under AngularSpeed, so all
        /// three share one category.
        /// </summary>
        [UnitCategory(UnitCategory.AngularSpeed)]
        [LocalizableDescription("Units_RevolutionsPerMinute", typeof(Resources))]
        RevolutionsPerMinute,

        /// <summary>
        /// OnOff is the sole member of the Boolean category; Amps, Custom and Percentage are
        /// likewise alone in theirs.
        /// </summary>
        [UnitCategory(UnitCategory.Boolean)]
        [LocalizableDescription("Units_OnOff", typeof(Resources))]
        OnOff,

        [UnitCategory(UnitCategory.Current)]
        [LocalizableDescription("Units_Amps", typeof(Resources))]
        Amps,

        /// <summary>
        /// Custom is value 12; it shares its name with the UnitCategory member in its attribute,
        /// but the two belong to different enums.
        /// </summary>
        [UnitCategory(UnitCategory.Custom)]
        [LocalizableDescription("Units_Custom", typeof(Resources))]
        Custom,

        [UnitCategory(UnitCategory.Distance)]
        [LocalizableDescription("Units_Feet", typeof(Resources))]
        Feet,

        [UnitCategory(UnitCategory.Distance)]
        [LocalizableDescription("Units_Kilometres", typeof(Resources))]
        Kilometres,

        [UnitCategory(UnitCategory.Distance)]
        [LocalizableDescription("Units_Metres", typeof(Resources))]
        Metres,

        [UnitCategory(UnitCategory.Distance)]
        [LocalizableDescription("Units_Miles", typeof(Resources))]
        Miles,

        [UnitCategory(UnitCategory.Distance)]
        [LocalizableDescription("Units_Millimetres", typeof(Resources))]
        Millimetres,
        
        /// <summary>
        /// Inserting a member anywhere but the end renumbers everything after it; for example a new
        /// Distance unit after NauticalMiles (18) would move ImperialGallonsPerMinute from 19 to
        /// 20.
        /// </summary>
        [UnitCategory(UnitCategory.Distance)]
        [LocalizableDescription("Units_NauticalMiles", typeof(Resources))]
        NauticalMiles,

        /// <summary>
        /// Flow rates break alphabetical order, with both gallon units before LitresPerHour, giving
        /// values 19, 20 and 21.
        /// </summary>
        [UnitCategory(UnitCategory.FlowRate)]
        [LocalizableDescription("Units_ImperialGallonsPerMinute", typeof(Resources))]
        ImperialGallonsPerMinute,

        [UnitCategory(UnitCategory.FlowRate)]
        [LocalizableDescription("Units_UsGallonsPerMinute", typeof(Resources))]
        UsGallonsPerMinute,

        [UnitCategory(UnitCategory.FlowRate)]
        [LocalizableDescription("Units_LitresPerHour", typeof(Resources))]
        LitresPerHour,

        [UnitCategory(UnitCategory.Percentage)]
        [LocalizableDescription("Units_Percentage", typeof(Resources))]
        Percentage,

        /// <summary>
        /// Period units run from Hours at 23 to Seconds at 25, ordered by name rather than by
        /// duration.
        /// </summary>
        [UnitCategory(UnitCategory.Period)]
        [LocalizableDescription("Units_Hours", typeof(Resources))]
        Hours,

        [UnitCategory(UnitCategory.Period)]
        [LocalizableDescription("Units_Milliseconds", typeof(Resources))]
        Milliseconds,

        [UnitCategory(UnitCategory.Period)]
        [LocalizableDescription("Units_Seconds", typeof(Resources))]
        Seconds,

        /// <summary>
        /// Each key string is written separately from the member name, so renaming a member leaves
        /// its resource key unchanged unless the string is edited too.
        /// </summary>
        [UnitCategory(UnitCategory.Pressure)]
        [LocalizableDescription("Units_Atmospheres", typeof(Resources))]
        Atmospheres,

        [UnitCategory(UnitCategory.Pressure)]
        [LocalizableDescription("Units_Bar", typeof(Resources))]
        Bar,

        [UnitCategory(UnitCategory.Pressure)]
        [LocalizableDescription("Units_KiloPascals", typeof(Resources))]
        KiloPascals,

        [UnitCategory(UnitCategory.Pressure)]
        [LocalizableDescription("Units_Millibar", typeof(Resources))]
        Millibar,

        /// <summary>
        /// PoundsPerSquareInch, at 30, closes the Pressure block that starts with Atmospheres at
        /// 26.
        /// </summary>
        [UnitCategory(UnitCategory.Pressure)]
        [LocalizableDescription("Units_PoundsPerSquareInch", typeof(Resources))]
        PoundsPerSquareInch,

        [UnitCategory(UnitCategory.Speed)]
        [LocalizableDescription("Units_FeetPerSecond", typeof(Resources))]
        FeetPerSecond,

        [UnitCategory(UnitCategory.Speed)]
        [LocalizableDescription("Units_KilometresPerHour", typeof(Resources))]
        KilometresPerHour,
        
        [UnitCategory(UnitCategory.Speed)]
        [LocalizableDescription("Units_Knots", typeof(Resources))]
        Knots,

        [UnitCategory(UnitCategory.Speed)]
        [LocalizableDescription("Units_MetresPerSecond", typeof(Resources))]
        MetresPerSecond,

        [UnitCategory(UnitCategory.Speed)]
        [LocalizableDescription("Units_MilesPerHour", typeof(Resources))]
        MilesPerHour,
        
        /// <summary>
        /// Temperature has two units, DegreesCelsius at 36 and DegreesFahrenheit at 37.
        /// </summary>
        [UnitCategory(UnitCategory.Temperature)]
        [LocalizableDescription("Units_DegreesCelsius", typeof(Resources))]
        DegreesCelsius,

        [UnitCategory(UnitCategory.Temperature)]
        [LocalizableDescription("Units_DegreesFahrenheit", typeof(Resources))]
        DegreesFahrenheit,

        [UnitCategory(UnitCategory.Torque)]
        [LocalizableDescription("Units_NewtonMetres", typeof(Resources))]
        NewtonMetres,

        [UnitCategory(UnitCategory.Torque)]
        [LocalizableDescription("Units_PoundFoot", typeof(Resources))]
        PoundFoot,

        [UnitCategory(UnitCategory.Voltage)]
        [LocalizableDescription("Units_Millivolts", typeof(Resources))]
        Millivolts,

        [UnitCategory(UnitCategory.Voltage)]
        [LocalizableDescription("Units_Volts", typeof(Resources))]
        Volts,

        [UnitCategory(UnitCategory.Volume)]
        [LocalizableDescription("Units_CubicInches", typeof(Resources))]
        CubicInches,

        [UnitCategory(UnitCategory.Volume)]
        [LocalizableDescription("Units_CubicMillimetres", typeof(Resources))]
        CubicMillimetres,
        
        /// <summary>
        /// As with flow rates, the gallon units come before Litres instead of following
        /// alphabetical order.
        /// </summary>
        [UnitCategory(UnitCategory.Volume)]
        [LocalizableDescription("Units_ImperialGallons", typeof(Resources))]
        ImperialGallons,

        [UnitCategory(UnitCategory.Volume)]
        [LocalizableDescription("Units_UsGallons", typeof(Resources))]
        UsGallons,

        /// <summary>
        /// Litres is the highest value, 46; members appended after it leave every earlier number
        /// unchanged.
        /// </summary>
        [UnitCategory(UnitCategory.Volume)]
        [LocalizableDescription("Units_Litres", typeof(Resources))]
        Litres,
    }
}
