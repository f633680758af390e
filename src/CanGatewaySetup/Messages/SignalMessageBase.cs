/*
 * Base for the signal-carrying messages. It stores the CanFdFullSignal once in the read-only
 * Signal and passes the sender on to MessageBase.
 */
namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    using Classes;

    public class SignalMessageBase : MessageBase
    {
        public CanFdFullSignal Signal { get; }

        protected SignalMessageBase(object sender, CanFdFullSignal signal)
            : base(sender)
        {
            this.Signal = signal;
        }

        /// <summary>
        /// Builds a plain base instance for cases that need no subtype-specific data.
        /// </summary>
        public static SignalMessageBase Create(object sender, CanFdFullSignal signal)
        {
            return new SignalMessageBase(sender, signal);
        }
    }
}
