/*
 * Pairs a CanFdFullSignal with a CustomSelected flag. The private constructor forces creation
 * through Create, which takes the flag before the signal.
 */
namespace CanGatewaySetup.Messages
{
    using CanGatewaySetup.Classes;

    internal sealed class CustomSignalSelectedMessage : SignalMessageBase
    {
        public bool CustomSelected { get; }

        private CustomSignalSelectedMessage(object sender, bool customSelected, CanFdFullSignal signal) 
            : base(sender, signal)
        {
            this.CustomSelected = customSelected;
        }

        public static CustomSignalSelectedMessage Create(object sender, bool customSelected, CanFdFullSignal signal)
        {
            return new CustomSignalSelectedMessage(sender, customSelected, signal);
        }
    }
}
