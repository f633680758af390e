/*
 * Checks a start bit against the outbound bus's message size, read from IocProvider each time
 * Validate runs.
 */
using System.Windows.Controls;
using System.Globalization;
using CanGatewaySetup.Enums;
using CanGatewaySetup.Properties;

namespace CanGatewaySetup.Classes.ValidationRules
{
    class StartBitRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            bool validStartBit;
            int intValue;
            // CanFdMode true gives CanFd (512 bits), so the maximum is 511; false or null gives
            // Can (64 bits), so the maximum is 63.
            uint maxStartBit = (uint)(IocProvider.Instance.OutboundBusViewModel.CanFdMode == true ? MessageSize.CanFd : MessageSize.Can) - 1;

            var badStartBitResult = new ValidationResult(false, $"{Resources.Validation_StartBit}{maxStartBit}");

            try
            {
                validStartBit = int.TryParse((string)value, out intValue);
            }
            catch (System.Exception)
            {
                return badStartBitResult;
            }

            // The range is 0 to maxStartBit inclusive; e.g. "63" passes on standard CAN, while
            // "64" passes only in CAN FD mode.
            if (validStartBit && intValue >= 0 && intValue <= maxStartBit)
                return ValidationResult.ValidResult;

            return badStartBitResult;
        }
    }
}
