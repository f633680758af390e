/*
 * Carries an old and a new value from the given sender, either possibly null. A receiver may write
 * back IsValid and NewStartBit, which start as false and null, for the sender to read afterwards.
 */
namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    public class PropertyChangeValidationMessage : MessageBase
    {
        public uint? OldValue { get; }

        public uint? NewValue { get; }

        public bool IsValid { get; set; }

        public uint? NewStartBit { get; set; }

        private PropertyChangeValidationMessage(object sender, uint? oldValue, uint? newValue)
            : base(sender)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public static PropertyChangeValidationMessage Create(object sender, uint? oldValue, uint? newValue)
        {
            return new PropertyChangeValidationMessage(sender, oldValue, newValue);
        }
    }
}
