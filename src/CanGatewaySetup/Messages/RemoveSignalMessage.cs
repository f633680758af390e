/*
 * Requests removal of one CanFdFullSignal, held as Signal by the base class. Create is the only
 * way to build one.
 */
using CanGatewaySetup.Classes;

namespace CanGatewaySetup.Messages
{
    internal sealed class RemoveSignalMessage : SignalMessageBase
    {
        private RemoveSignalMessage(object sender, CanFdFullSignal signal) : base(sender, signal)
        {
        }

        public static RemoveSignalMessage Create(object sender, CanFdFullSignal signal)
        {
            return new RemoveSignalMessage(sender, signal);
        }
    }
}
