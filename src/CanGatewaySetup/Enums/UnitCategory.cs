/*
 * Lists measurement unit categories, each tagged with a LocalizableDescription whose key in
 * Properties.Resources is "UnitCategory_" followed by the member name, through which its localized
 * description is looked up. The members take implicit values from 0 in declaration order, so
 * Acceleration is 0 and Custom, the seventeenth, is 16.
 */
using Melmevo.Core;

namespace CanGatewaySetup.Enums
{
    /// <summary>
    /// Describes a measurement unit's category.
    /// <see cref="Properties.Resources"/>
    /// </summary>
    public enum UnitCategory
    {
        /// <summary>
        /// Inserting or reordering members shifts the numeric value of every later one, which
        /// matters wherever a category is stored or compared as a number.
        /// </summary>
        [LocalizableDescription("UnitCategory_Acceleration", typeof(Properties.Resources))]
        Acceleration,
        [LocalizableDescription("UnitCategory_Angle", typeof(Properties.Resources))]
        Angle,
        [LocalizableDescription("UnitCategory_AngularAcceleration", typeof(Properties.Resources))]
        AngularAcceleration,
        [LocalizableDescription("UnitCategory_AngularSpeed", typeof(Properties.Resources))]
        AngularSpeed,
        [LocalizableDescription("UnitCategory_Boolean", typeof(Properties.Resources))]
        Boolean,
        [LocalizableDescription("UnitCategory_Current", typeof(Properties.Resources))]
        Current,
        [LocalizableDescription("UnitCategory_Distance", typeof(Properties.Resources))]
        Distance,
        [LocalizableDescription("UnitCategory_FlowRate", typeof(Properties.Resources))]
        FlowRate,
        [LocalizableDescription("UnitCategory_Percentage", typeof(Properties.Resources))]
        Percentage,
        [LocalizableDescription("UnitCategory_Period", typeof(Properties.Resources))]
        Period,
        [LocalizableDescription("UnitCategory_Pressure", typeof(Properties.Resources))]
        Pressure,
        [LocalizableDescription("UnitCategory_Speed", typeof(Properties.Resources))]
        Speed,
        [LocalizableDescription("UnitCategory_Temperature", typeof(Properties.Resources))]
        Temperature,
        [LocalizableDescription("UnitCategory_Torque", typeof(Properties.Resources))]
        Torque,
        [LocalizableDescription("UnitCategory_Voltage", typeof(Properties.Resources))]
        Voltage,
        [LocalizableDescription("UnitCategory_Volume", typeof(Properties.Resources))]
        Volume,
        /// <summary>
        /// Custom stays last; a new category added above it changes Custom's value from 16.
        /// </summary>
        [LocalizableDescription("UnitCategory_Custom", typeof(Properties.Resources))]
        Custom
    }
}
