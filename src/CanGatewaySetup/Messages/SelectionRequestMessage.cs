/*
 * Carries a CanFdFullSignal whose selection is requested. It adds nothing to SignalMessageBase
 * beyond a private constructor behind Create.
 */
namespace CanGatewaySetup.Messages
{
    using CanGatewaySetup.Classes;

    internal sealed class SelectionRequestMessage : SignalMessageBase
    {
        private SelectionRequestMessage(object sender, CanFdFullSignal signal) : base(sender, signal)
        {
        }

        public static SelectionRequestMessage Create(object sender, CanFdFullSignal signal)
        {
            return new SelectionRequestMessage(sender, signal);
        }
    }
}
