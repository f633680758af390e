/*
 * Accepts a signal length given as text when it is an integer from 1 to MaximumSignalLength (64).
 */
using System.Windows.Controls;
using System.Globalization;
using CanGatewaySetup.Properties;

namespace CanGatewaySetup.Classes.ValidationRules
{
    class LengthRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            bool validLength;
            int intValue;
            var badLengthResult = new ValidationResult(false, Resources.Validation_Length + Constants.MaximumSignalLength.ToString());

            try
            {
                // A non-string value makes the cast throw, and that gives the invalid result.
                validLength = int.TryParse((string)value, out intValue);
            }
            catch (System.Exception)
            {
                return badLengthResult;
            }

            // Both bounds are inclusive: "64" passes, while "0" and "65" fail; the error message
            // ends with 64.
            if (validLength && intValue > 0 && intValue <= Constants.MaximumSignalLength) return ValidationResult.ValidResult;

            return badLengthResult;
        }
    }
}
