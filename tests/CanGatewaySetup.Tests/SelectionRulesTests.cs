/*
 * Checks two selection rules: a string extension that maps a signal name to a wheel position, and
 * a tree walk that sets each message node's checked-signal count, identifier and name.
 */
using System.Linq;
using CanGatewaySetup.Classes;
using CanGatewaySetup.Controls.Explorer;
using CanGatewaySetup.Enums;
using Xunit;

namespace CanGatewaySetup.Tests
{
    // J6: which signals are wheel speeds, and the explorer's count of selected signals per message.
    public class SelectionRulesTests
    {
        [Fact]
        public void WheelSpeedNamesGiveTheirWheelIgnoringCase()
        {
            // Wheel codes FL, FR, RL and RR are found in any case and among other words.
            // "wheel_speed" has no wheel code, so it gives Unknown.
            var names = new[] { "WHEEL_SPEED_FL", "Wss2_FR_kmh", "rl_ws", "Wheel Speed RR", "wheel_speed" };

            Assert.Equal(new[] { WheelLocation.FrontLeft, WheelLocation.FrontRight, WheelLocation.RearLeft, WheelLocation.RearRight, WheelLocation.Unknown },
                names.Select(n => n.WheelSpeed()));
        }

        [Fact]
        public void SetMessageSelectedCountCountsCheckedSignalsAndTakesIdentifierAndNameFromTheSignals()
        {
            var brakes = new MessageModel("Renamed", new[] { Signal("Front", 0x121), Signal("Rear", 0x120), Signal("Park", 0x120) });
            var engine = new MessageModel("Engine", new[] { Signal("Rpm", 0x200) }) { SelectedCount = 5 };
            var root = new TreeNodeModel { Children = { new FileModel { Children = { brakes, engine } } } };
            brakes.Children[0].IsChecked = true;
            brakes.Children[2].IsChecked = true;
            ((SignalModel)brakes.Children[0]).Signal.Group = "Chassis";

            root.SetMessageSelectedCount();

            // Two of the three signals are checked. 0x120 and "Brakes" are the values shared by
            // the second and third signals, not the first signal's 0x121 or "Chassis", and they
            // replace the constructor's "Renamed".
            Assert.Equal((2, 0x120u, "Brakes"), (brakes.SelectedCount, brakes.Identifier, brakes.Name));
            // A stale count of 5 is reset to 0 when none of the message's signals is checked.
            Assert.Equal(0, engine.SelectedCount);
        }

        private static CanFdFullSignal Signal(string name, uint identifier)
        {
            return new CanFdFullSignal { Name = name, Group = "Brakes", Identifier = identifier };
        }
    }
}
