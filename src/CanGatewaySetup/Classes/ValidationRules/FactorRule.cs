/*
 * Accepts a scale factor only if it parses as a double and is not zero.
 */
using System.Windows.Controls;
using Melmevo.Core;
using System.Globalization;
using CanGatewaySetup.Properties;

namespace CanGatewaySetup.Classes.ValidationRules
{
    class FactorRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            bool validFactor;
            double dblValue;
            var badFactorResult = new ValidationResult(false, Resources.Validation_Factor ?? "");

            try
            {
                // The cast throws for a non-string value, which is caught below, while null simply
                // fails to parse. Parsing uses the thread's current culture.
                validFactor = double.TryParse((string)value, out dblValue);
            }
            catch (System.Exception)
            {
                return badFactorResult;
            }

            // Zero is judged by Maths.Compare at tolerance 0.00000000001, so "0" or "0.0" fails
            // while "0.5" passes.
            if (validFactor && Maths.Compare(dblValue, 0, 0.00000000001) != ValueIs.EqualTo) return ValidationResult.ValidResult;

            return badFactorResult;
        }
    }
}
