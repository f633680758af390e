/*
 * Asks for a signal to be edited. Create's signal argument defaults to null, so the message may
 * carry no signal.
 */
namespace CanGatewaySetup.Messages
{
    using CanGatewaySetup.Classes;

    internal sealed class EditSignalMessage : SignalMessageBase
    {
        private EditSignalMessage(object sender, CanFdFullSignal signal) : base(sender, signal)
        {
        }

        public static EditSignalMessage Create(object sender, CanFdFullSignal canFullSignal = null)
        {
            return new EditSignalMessage(sender, canFullSignal);
        }
    }
}
