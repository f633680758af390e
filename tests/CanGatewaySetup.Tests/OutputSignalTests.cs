using CanGatewaySetup.Classes;
using CanGatewaySetup.Messages;
using CanGatewaySetup.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.DataSource;
using Xunit;

namespace CanGatewaySetup.Tests
{
    // J10: the pair the signal converter sends for a signal (on Save, or its pristine pair on Cancel) makes it a
    // conversion only when the pair converts the value.
    public class OutputSignalTests
    {
        [Fact]
        public void OnlyAPairThatConvertsTheValueMakesTheSignalAConversion()
        {
            var source = new CanFdFullSignal { Name = "Speed", Group = "Vehicle", Identifier = 0x100, Length = 16, Scale = 0.01 };
            var signal = OutputSignalViewModel.Create(source);
            var renamed = ConverterSignalViewModel.CreatePinnable(source, true);
            renamed.Name = "VehicleSpeed";

            // The token signal.Id delivers the pair only to this signal. A rename alone doesn't
            // change the value, so it must leave IsModified false.
            Messenger.Default.Send(SignalConvertedMessage.Create(this, ConverterSignalViewModel.Create(source), renamed), signal.Id);
            // Read now, because the next pair changes it.
            var renamedIsModified = signal.IsModified;
            var lengthened = ConverterSignalViewModel.CreatePinnable(source, true);
            // A length of 16 to 32 changes the value, so this pair makes the signal a conversion,
            // and the description shows the new length.
            lengthened.Length = 32;
            Messenger.Default.Send(SignalConvertedMessage.Create(this, ConverterSignalViewModel.Create(source), lengthened), signal.Id);

            Assert.False(renamedIsModified);
            Assert.True(signal.IsModified);
            Assert.Equal("Speed (32 bits)", signal.Description);
        }

        // The converter pins a start bit typed in its box (SignalConverterViewModel reads the flag on StartBit's change).
        [Fact]
        public void AStartBitTypedInTheConverterIsSeenAsTypedWhenItChanges()
        {
            var output = ConverterSignalViewModel.CreatePinnable(new CanFdFullSignal { Name = "Speed", Length = 16, ByteOrder = ByteOrder.Intel }, true);
            bool? changedWithFocus = null;
            // Other property changes keep the last value, so only StartBit's own change records
            // the flag.
            output.PropertyChanged += (s, e) => changedWithFocus = e.PropertyName == nameof(output.StartBit) ? output.StartBitChangedWithFocus : changedWithFocus;

            // The command takes its flag as the text "True".
            output.StartBitGotKeyboardFocusExecute("True");
            output.StartBit = 40;

            Assert.True(changedWithFocus);
        }
    }
}
