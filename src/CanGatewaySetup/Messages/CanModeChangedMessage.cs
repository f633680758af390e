/*
 * Carries one bool Mode to messenger recipients. The private constructor means instances come only
 * from Create.
 */
namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    internal sealed class CanModeChangedMessage : MessageBase
    {
        public bool Mode { get; }

        private CanModeChangedMessage(object sender, bool mode) : base(sender)
        {
            Mode = mode;
        }

        public static CanModeChangedMessage Create(object sender, bool mode)
        {
            return new CanModeChangedMessage(sender, mode);
        }
    }
}
