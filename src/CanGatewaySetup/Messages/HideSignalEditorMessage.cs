/*
 * Closes the signal editor, carrying the edited signal as Signal and the signal it replaces as
 * Original. Both may be null.
 */
using CanGatewaySetup.Classes;
using GalaSoft.MvvmLight.Messaging;

namespace CanGatewaySetup.Messages
{
    internal sealed class HideSignalEditorMessage : SignalMessageBase
    {
        public CanFdFullSignal Original { get; }

        private HideSignalEditorMessage(object sender, CanFdFullSignal signal, CanFdFullSignal original) 
            : base(sender, signal)
        {
            Original = original;
        }

        public static HideSignalEditorMessage Create(object sender, CanFdFullSignal signal, CanFdFullSignal original)
        {
            return new HideSignalEditorMessage(sender, signal, original);
        }

        /// <summary>
        /// The sender-only form is the same as passing null for both the edited and the original
        /// signal.
        /// </summary>
        public static HideSignalEditorMessage Create(object sender)
        {
            return Create(sender, null, null);
        }
    }
}
