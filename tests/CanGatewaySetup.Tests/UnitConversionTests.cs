/*
 * Tests the unit converter, which looks up factors and offsets between two unit texts. It also
 * tests how a converter signal applies the result: as a source, as an output built from its
 * pre-conversion values, after a JSON round trip, and when the user has typed a factor.
 */
using CanGatewaySetup.Classes;
using CanGatewaySetup.Properties;
using CanGatewaySetup.ViewModels;
using Melmevo.DataSource;
using Newtonsoft.Json;
using Xunit;

namespace CanGatewaySetup.Tests
{
    // J10: unit conversions between the program's unit texts, and what they do to a converter signal.
    public class UnitConversionTests
    {
        private readonly UnitConverter converter = new UnitConverter();

        [Fact]
        public void ConvertGivesTheFactorsOfKnownUnitsIgnoringCase()
        {
            var conversion = converter.Convert("KiloMeterPerHour", Resources.Units_MilesPerHour.ToUpperInvariant());
            var gravity = converter.Convert(Resources.Units_GUnits, Resources.Units_FeetPerSecondSquared);
            var pressure = converter.Convert(Resources.Units_PoundsPerSquareInch, Resources.Units_KiloPascals);

            Assert.Equal((true, true, true), (conversion.IsValid, conversion.InputRecognised, conversion.OutputRecognised));
            // Kilometres per hour to miles per hour is carried by the input factor, since 1 km/h
            // is 0.621371 mph, while the output side stays at factor 1 and offset 0.
            Assert.Equal((0.621371m, 0m, 1m, 0m), (conversion.InputFactor, conversion.InputOffset, conversion.OutputFactor, conversion.OutputOffset));
            Assert.Equal((1m, 0m), (gravity.OutputFactor, gravity.OutputOffset));
            Assert.Equal(6.89476m, pressure.InputFactor);
        }

        [Fact]
        public void ConvertWithoutAConversionIsInvalidAndTellsWhichUnitIsUnrecognised()
        {
            var unknown = converter.Convert("furlongs", Resources.Units_MilesPerHour);
            var unrelated = converter.Convert(Resources.Units_KilometresPerHour, Resources.Units_DegreesCelsius);

            // An unrecognised unit gives an empty, invalid conversion whose factor is the
            // identity, 1. Two recognised but unrelated units are also invalid.
            Assert.Equal((false, false, true, true, 1m), (unknown.IsValid, unknown.InputRecognised, unknown.OutputRecognised, unknown.IsEmpty, unknown.InputFactor));
            Assert.Equal((false, true, true), (unrelated.IsValid, unrelated.InputRecognised, unrelated.OutputRecognised));
        }

        [Fact]
        public void ApplyUnitConversionScalesTheOriginalFactorAndOffsetAndMakesTheSignalDirty()
        {
            var conversion = converter.Convert(Resources.Units_DegreesFahrenheit, Resources.Units_DegreesCelsius);
            var source = Create(Resources.Units_DegreesFahrenheit);
            var output = Create(Resources.Units_DegreesCelsius);

            source.ApplyUnitConversion(conversion);
            output.ApplyUnitConversion(conversion, true);
            output.ApplyUnitConversion(conversion, true);

            // The source keeps factor 0.5 and has its offset moved from −40 to −72, a shift of
            // −32.
            Assert.Equal((0.5, -72.0), (source.Factor, source.Offset));
            // After being applied twice, the output still gives 0.5 × 5/9 ≈ 0.2777777778 and (−40
            // − 32) × 5/9 = −40. Each call therefore works from the original factor and offset,
            // not from the last result.
            Assert.Equal(0.2777777778, output.Factor, 10);
            Assert.Equal(-40.0, output.Offset);
            Assert.True(output.IsDirty());
            output.MarkClean();
            Assert.False(output.IsDirty());
        }

        // J15: a saved setup reopens a converted signal from the factor and offset it had before its unit conversion.
        [Fact]
        public void SavedUnitConversionIsAppliedAgainToTheOriginalFactorAndOffset()
        {
            var conversion = converter.Convert(Resources.Units_DegreesFahrenheit, Resources.Units_DegreesCelsius);
            var output = Create(Resources.Units_DegreesCelsius);
            output.ApplyUnitConversion(conversion, true);

            var loaded = JsonConvert.DeserializeObject<ConverterSignalViewModel>(JsonConvert.SerializeObject(output));
            loaded.ApplyUnitConversion(conversion, true);

            Assert.Equal((output.Factor, output.Offset), (loaded.Factor, loaded.Offset));
        }

        [Fact]
        public void FactorTypedByTheUserIsNotOverwrittenByAUnitConversion()
        {
            var output = Create(Resources.Units_DegreesCelsius);
            // The "True" argument marks the factor box as focused, so the following assignment
            // counts as typed by the user and survives the conversion.
            output.FactorOffsetGotKeyboardFocusExecute("True");
            output.Factor = 2;

            output.ApplyUnitConversion(converter.Convert(Resources.Units_DegreesFahrenheit, Resources.Units_DegreesCelsius), true);

            Assert.Equal(2.0, output.Factor);
        }

        private static ConverterSignalViewModel Create(string units)
        {
            // An 8-bit unsigned signal with factor 0.5 and offset −40 spans −40 to 255 × 0.5 − 40
            // = 87.5, which are the minimum and maximum given here.
            return ConverterSignalViewModel.Create("OilTemp", 8, ByteOrder.Intel, DataFormat.Unsigned, 0.5, -40, -40, 87.5, 0, units);
        }
    }
}
