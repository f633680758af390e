using CanGatewaySetup.Classes;
using CanGatewaySetup.Messages;
using CanGatewaySetup.ViewModels;
using GalaSoft.MvvmLight.Messaging;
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

            Messenger.Default.Send(SignalConvertedMessage.Create(this, ConverterSignalViewModel.Create(source), renamed), signal.Id);
            var renamedIsModified = signal.IsModified;
            var scaled = ConverterSignalViewModel.CreatePinnable(source, true);
            scaled.Factor = 0.1;
            Messenger.Default.Send(SignalConvertedMessage.Create(this, ConverterSignalViewModel.Create(source), scaled), signal.Id);

            Assert.False(renamedIsModified);
            Assert.True(signal.IsModified);
        }
    }
}
