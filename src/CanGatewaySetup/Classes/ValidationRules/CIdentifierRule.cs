/*
 * Validates that text is a non-empty C identifier as judged by the CAN FD DBC writer, whose
 * maximum identifier length also goes into the error message.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using Melmevo.DataSource.CanFd.Interfaces;
using Melmevo.FileRoutines.Can_Fd_Files;
using CanGatewaySetup.Properties;

namespace CanGatewaySetup.Classes.ValidationRules
{
    class CIdentifierRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A writer with no file is built only to reach IsValidCIdentifier and
            // MaximumCIdentifierLength.
            var dbcFileWriter = new CanFdDbcFileWriter((ICanFdFile)null);
            string stringValue;
            var badCIdentifierResult = new ValidationResult(false, string.Format(Resources.Validation_CIdentifier, dbcFileWriter.MaximumCIdentifierLength));
            bool validCIdentifier;

            try
            {
                // A non-string value becomes null here; any exception from the check is reported
                // as the same invalid result.
                stringValue = value as string;
                validCIdentifier = dbcFileWriter.IsValidCIdentifier(stringValue);
            }
            catch (Exception)
            {
                return badCIdentifierResult;
            }

            // Empty or null text is rejected even if the writer accepts it.
            if (validCIdentifier && !string.IsNullOrEmpty(stringValue)) return ValidationResult.ValidResult;

            return badCIdentifierResult;
        }
    }
}
