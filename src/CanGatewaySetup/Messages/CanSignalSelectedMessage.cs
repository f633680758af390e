/*
 * Announces a selected CanFdFullSignal, optionally tagged with a WheelLocation. The constructors
 * are private, so messages are built only through the two Create overloads. Without a wheel, Wheel
 * keeps its enum default.
 */
namespace CanGatewaySetup.Messages
{
    using CanGatewaySetup.Enums;
    using CanGatewaySetup.Classes;

    public sealed class CanSignalSelectedMessage : SignalMessageBase
    {
        /// <summary>
        /// Starts as true and, unlike Wheel, stays settable after creation, so a sender can change
        /// it before sending.
        /// </summary>
        public bool SelectionState { get; set; } = true;

        public WheelLocation Wheel { get; }

        private CanSignalSelectedMessage(object sender, CanFdFullSignal signal)
            : base(sender, signal)
        {

        }

        private CanSignalSelectedMessage(object sender, CanFdFullSignal signal, WheelLocation wheel)
            : this(sender, signal)
        {
            Wheel = wheel;
        }

        public static CanSignalSelectedMessage Create(object sender, CanFdFullSignal signal)
        {
            return new CanSignalSelectedMessage(sender, signal);
        }

        public static CanSignalSelectedMessage Create(object sender, CanFdFullSignal signal, WheelLocation wheel)
        {
            return new CanSignalSelectedMessage(sender, signal, wheel);
        }
    }
}
