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
            uint maxCanMessageSize = (uint)(IocProvider.Instance.OutboundBusViewModel.CanFdMode == true ? MessageSize.CanFd : MessageSize.Can) - 1;

            var badLengthResult = new ValidationResult(false, $"{Resources.Validation_StartBit}{maxCanMessageSize}");

            try
            {
                validStartBit = int.TryParse((string)value, out intValue);
            }
            catch (System.Exception)
            {
                return badLengthResult;
            }

            if (validStartBit && intValue >= 0 && intValue <= maxCanMessageSize)
                return ValidationResult.ValidResult;

            return badLengthResult;
        }
    }
}
