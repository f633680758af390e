using System.Collections.Generic;
using System.Linq;
using CanGatewaySetup.Classes;
using Melmevo.DataSource;
using Newtonsoft.Json;
using Xunit;

namespace CanGatewaySetup.Tests
{
    // J14/J10: the start bits (INI, DBC, converter) read from an output message's bit layout.
    public class StartBitServiceTests
    {
        [Fact]
        public void StartBitsOfMotorolaAndPaddedIntelSignals()
        {
            // As SignalArranger.CreateMessage: CAN bus order, each byte from bit 7 down to bit 0.
            var bits = new List<BitWrapper>();
            // Each list index is a CanBusPosition, and i + j is the Motorola bit number. Index 0
            // is bit 7 of byte 0, index 4 is bit 3, and index 15 is bit 8.
            for (int i = 0; i <= 56; i += 8)
            {
                for (int j = 7; j >= 0; j--)
                {
                    bits.Add(BitWrapper.Create(i + j, bits.Count, string.Empty));
                }
            }
            // Motorola 3|12 (bits 3..0, 15..8); Intel 20|12 padded to bits 16..31, its padding 16..19 unusable.
            Use(bits.Where(b => b.CanBusPosition >= 4 && b.CanBusPosition < 16), "Speed");
            Use(bits.Where(b => b.MotorolaPosition >= 16 && b.MotorolaPosition < 32), "Rpm");
            // The Intel signal owns positions 16..31, but its data starts at 20.
            bits.Where(b => b.MotorolaPosition >= 16 && b.MotorolaPosition < 20).ToList().ForEach(b => b.IsUnusable = true);
            var service = new StartBitService();

            var motorola = service.DetermineSignalStartBit(bits, new CanFdFullSignal { Name = "Speed", ByteOrder = ByteOrder.Motorola });
            var intel = service.DetermineSignalStartBit(bits, new CanFdFullSignal { Name = "Rpm", ByteOrder = ByteOrder.Intel });
            var missing = service.DetermineSignalStartBit(bits, new CanFdFullSignal { Name = "Yaw", ByteOrder = ByteOrder.Intel });
            // J15: a saved setup's bit layout loads back with its positions and one owner a bit
            var loaded = JsonConvert.DeserializeObject<List<BitWrapper>>(JsonConvert.SerializeObject(bits));
            var loadedMotorola = service.DetermineSignalStartBit(loaded, new CanFdFullSignal { Name = "Speed", ByteOrder = ByteOrder.Motorola });

            // Speed's first bit on the bus is index 4, which is Motorola bit 3, the DBC start bit.
            // Its last bit, 8, is what the UI and the conversion INI use.
            Assert.Equal((4u, 8u, 3u, 8u), (motorola.IniStandard, motorola.IniConversion, motorola.Dbc, motorola.Ui));
            // The standard INI counts the padding and gives 16, while the DBC and UI give 20, the
            // first usable bit.
            Assert.Equal((16u, 16u, 20u, 20u), (intel.IniStandard, intel.IniConversion, intel.Dbc, intel.Ui));
            // A name that owns no bit gives uint.MaxValue.
            Assert.Equal((uint.MaxValue, uint.MaxValue), (missing.IniStandard, missing.Dbc));
            Assert.Equal((motorola.IniStandard, motorola.Dbc), (loadedMotorola.IniStandard, loadedMotorola.Dbc));
            // After loading, each bit must have as many names as before.
            Assert.Equal(bits.Select(b => b.Names.Count), loaded.Select(b => b.Names.Count));
        }

        private static void Use(IEnumerable<BitWrapper> bits, string name)
        {
            foreach (var bit in bits)
            {
                bit.IsUsed = true;
                bit.Name = name;
            }
        }
    }
}
