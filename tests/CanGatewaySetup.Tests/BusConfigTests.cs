/*
 * Checks that a CAN FD bus view model broadcasts its mode changes through the shared default
 * messenger, with a handler that collects the modes sent by the instance under test.
 */
using System.Collections.Generic;
using CanGatewaySetup.Messages;
using CanGatewaySetup.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace CanGatewaySetup.Tests
{
    // J12: a bus tells the program when its CAN FD mode changes, except while a saved setup is restored.
    public class BusConfigTests
    {
        private readonly BusConfigCanFdViewModel outbound = new BusConfigCanFdViewModel();
        private readonly List<bool> modes = new List<bool>();

        [Fact]
        public void CanFdModeChangeSendsCanModeChangedMessageUnlessSettingUp()
        {
            // Messenger.Default is process-wide, so Handle compares the sender to drop messages
            // from other buses. The five steps run in this order and must yield exactly true then
            // false, and the test name puts the change made while Setup is true among those that
            // send nothing.
            Messenger.Default.Register<CanModeChangedMessage>(this, Handle);

            outbound.CanFdMode = true;
            outbound.Setup = true;
            outbound.CanFdMode = false;
            outbound.Setup = false;
            outbound.CanFdMode = null;

            Assert.Equal(new[] { true, false }, modes);
        }

        private void Handle(CanModeChangedMessage message)
        {
            if (message.Sender == outbound)
            {
                modes.Add(message.Mode);
            }
        }
    }
}
