/*
 * Holds the factor and offset for an input unit and an output unit, along with flags for whether
 * each side was recognised, whether the conversion is valid and whether it is the empty default.
 */
namespace CanGatewaySetup.Classes
{
    public class UnitConversion : System.ICloneable
    {
        private UnitConversion(decimal inputFactor, decimal inputOffset, decimal outputFactor, decimal outputOffset)
        {
            InputFactor = inputFactor;
            InputOffset = inputOffset;
            OutputFactor = outputFactor;
            OutputOffset = outputOffset;
        }

        public bool InputRecognised { get; set; }
        public bool OutputRecognised { get; set; }

        public decimal InputFactor { get; set; }
        public decimal InputOffset { get; set; }
        public decimal OutputFactor { get; set; }
        public decimal OutputOffset { get; set; }
        /// <summary>
        /// Settable only inside the class, so only Empty, or a Clone of an empty instance, yields
        /// true; Create leaves it false.
        /// </summary>
        public bool IsEmpty { get; private set; }
        public bool IsValid { get; set; }

        public static UnitConversion Create(decimal inputFactor, decimal inputOffset, decimal outputFactor, decimal outputOffset)
        {
            return new UnitConversion(inputFactor, inputOffset, outputFactor, outputOffset);
        }

        /// <summary>
        /// Factors of 1 and offsets of 0, with IsValid left at its default of false.
        /// </summary>
        public static UnitConversion Empty()
        {
            return new UnitConversion(1m, 0, 1m, 0)
            {
                IsEmpty = true,
                InputRecognised = false,
                OutputRecognised = false
            };
        }

        /// <summary>
        /// Copies all four numbers and all four flags into a new instance; Create would reset the
        /// flags.
        /// </summary>
        public object Clone()
        {
            return new UnitConversion(InputFactor, InputOffset, OutputFactor, OutputOffset)
            {
                IsEmpty = IsEmpty,
                InputRecognised = InputRecognised,
                OutputRecognised = OutputRecognised,
                IsValid = IsValid
            };
        }

        /// <summary>
        /// Typed form of Clone.
        /// </summary>
        public UnitConversion Copy()
        {
            return Clone() as UnitConversion;
        }
    }
}
