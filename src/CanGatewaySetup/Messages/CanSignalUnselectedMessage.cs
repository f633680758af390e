/*
 * Announces that a CanFdFullSignal was unselected, with at most one extra detail: an ExplorerOnly
 * flag or the OutputMessageViewModel involved. Every constructor chains to the two-argument one,
 * so Signal is always stored by SignalMessageBase. The detail not supplied keeps false or null.
 */
namespace CanGatewaySetup.Messages
{
    using CanGatewaySetup.Classes;
    using CanGatewaySetup.Enums;
    using CanGatewaySetup.ViewModels;

    internal sealed class CanSignalUnselectedMessage : SignalMessageBase
    {
        public CanSignalUnselectedMessage(object sender, CanFdFullSignal signal)
            : base(sender, signal)
        {

        }

        public CanSignalUnselectedMessage(object sender, CanFdFullSignal signal, bool explorerOnly)
            : this(sender, signal)
        {
            ExplorerOnly = explorerOnly;
        }

        public CanSignalUnselectedMessage(object sender, OutputMessageViewModel outputMessageViewModel, CanFdFullSignal signal)
            : this(sender, signal)
        {
            Model = outputMessageViewModel;
        }

        /// <summary>
        /// False unless the explorerOnly overload was used.
        /// </summary>
        public bool ExplorerOnly { get; }

        /// <summary>
        /// Null unless the overload taking an OutputMessageViewModel was used.
        /// </summary>
        public OutputMessageViewModel Model { get; }

        public static CanSignalUnselectedMessage Create(object sender, CanFdFullSignal signal)
        {
            return new CanSignalUnselectedMessage(sender, signal);
        }

        public static CanSignalUnselectedMessage Create(object sender, CanFdFullSignal signal, bool explorerOnly)
        {
            return new CanSignalUnselectedMessage(sender, signal, explorerOnly);
        }

        /// <summary>
        /// Here the view model comes before the signal, unlike the other overloads, which take the
        /// signal second.
        /// </summary>
        public static CanSignalUnselectedMessage Create(object sender, OutputMessageViewModel outputMessageViewModel, CanFdFullSignal canFdFullSignal)
        {
            return new CanSignalUnselectedMessage(sender, outputMessageViewModel, canFdFullSignal);
        }
    }
}
