/*
 * Exercises the DBC file handler in both directions. One test loads a CAN FD DBC text written to a
 * temporary file and flattens it into one signal per row. The other saves a built signal
 * collection and loads it back. xUnit gives each test a fresh class instance, so the GUID-named
 * file belongs to one test, and Dispose removes it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CanGatewaySetup.Classes;
using Melmevo.DataSource;
using Xunit;

namespace CanGatewaySetup.Tests
{
    // J4: an inbound DBC file read into the explorer's signals; J14: the output signals written as GW-CONFIG.DBC.
    public class DbcLoadTests : IDisposable
    {
        /// <summary>
        /// Two messages are defined. One is a standard frame, 256 (0x100). The other has DBC
        /// identifier 2566844672, whose bit 31 marks an extended frame in DBC, and clearing that
        /// bit leaves 0x18FEF100. The BusType attribute "CAN FD" is what the IsCanFd assertion
        /// relies on.
        /// </summary>
        private const string Dbc = @"VERSION """"

BU_: ECU GW

BO_ 256 Wheels: 8 ECU
 SG_ WheelSpeed_FL : 0|16@1+ (0.01,0) [0|655.35] ""km/h"" GW
 SG_ Temperature : 23|12@0- (0.1,-40) [-244.8|164.7] ""degC"" GW

BO_ 2566844672 EngineData: 64 ECU
 SG_ Rpm : 7|16@0+ (0.25,0) [0|16383.75] ""rpm"" GW

BA_DEF_ ""BusType"" STRING ;
BA_ ""BusType"" ""CAN FD"";
";

        private readonly string file = Path.Combine(Path.GetTempPath(), $"dbc-{Guid.NewGuid():N}.dbc");
        private readonly FdDbcFileHandler handler = new FdDbcFileHandler();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public async Task LoadGivesSignalsGroupedByMessageWithMotorolaStartBitsAsLsb()
        {
            File.WriteAllText(file, Dbc);

            // Load is awaited before CanFdFile is read. ToCanFdFullSignals keeps the file's signal
            // order and uses each signal's message name as its Group.
            await handler.Load(file);
            var signals = handler.CanFdFile.ToCanFdFullSignals();

            Assert.True(handler.CanFdFile.IsCanFd);
            Assert.Equal(new[] { "WheelSpeed_FL", "Temperature", "Rpm" }, signals.Select(s => s.Name));
            Assert.Equal(new[] { "Wheels", "Wheels", "EngineData" }, signals.Select(s => s.Group));
            Assert.Equal(new uint[] { 0x100, 0x100, 0x18FEF100 }, signals.Select(s => s.Identifier));
            Assert.Equal(new[] { false, false, true }, signals.Select(s => s.IsExtended));
            Assert.Equal(new uint[] { 8, 8, 64 }, signals.Select(s => s.DataLengthCode));
            Assert.Equal(new uint[] { 0, 23, 7 }, signals.Select(s => s.OriginalStartBit));
            // For Motorola signals, StartBit holds the least significant bit, while
            // OriginalStartBit keeps the DBC value. Temperature starts at 23 and takes bits 23..16
            // then 31..28, ending at 28. Rpm takes 7..0 then 15..8, ending at 8. Intel
            // WheelSpeed_FL stays at 0.
            Assert.Equal(new uint[] { 0, 28, 8 }, signals.Select(s => s.StartBit));
            Assert.Equal((ByteOrder.Intel, DataFormat.Unsigned), (signals[0].ByteOrder, signals[0].DataFormat));
            var temperature = signals[1];
            Assert.Equal((ByteOrder.Motorola, DataFormat.Signed, 12u, 0.1, -40.0, -244.8, 164.7, "degC"),
                (temperature.ByteOrder, temperature.DataFormat, temperature.Length, temperature.Scale, temperature.Offset, temperature.Minimum, temperature.Maximum, temperature.Units));
        }

        [Fact]
        public async Task SavedOutputSignalsReadBackTheSame()
        {
            var signals = new Collection<CanFdFullSignal>
            {
                Signal("Speed", "Out1", 0x400, false, 7, 16, ByteOrder.Motorola, DataFormat.Unsigned, 0.5, 0, 0, 32767.5, "mph"),
                Signal("Accel", "Out1", 0x400, false, 16, 12, ByteOrder.Intel, DataFormat.Signed, 0.01, -1, -21.48, 19.47, "g"),
                Signal("Yaw", "Out2", 0x1ABCDE, true, 0, 32, ByteOrder.Intel, DataFormat.Single, 1, 0, -500, 500, "deg/s")
            };
            var canFdFile = signals.ToCanFdFile();
            // The result of ToCanFdFile is flagged CAN FD by hand, so the round trip can show that
            // the flag is written and read back.
            canFdFile.IsCanFd = true;

            handler.Save(file, canFdFile);
            await handler.Load(file);
            var loaded = handler.CanFdFile.ToCanFdFullSignals();

            Assert.True(handler.CanFdFile.IsCanFd);
            // The saved StartBit comes back as OriginalStartBit, so Save writes the given start
            // bit as the DBC start bit.
            Assert.Equal(signals.Select(s => (s.Name, s.Group, s.Identifier, s.IsExtended, s.DataLengthCode, s.StartBit, s.Length, s.ByteOrder, s.DataFormat, s.Scale, s.Offset, s.Minimum, s.Maximum, s.Units)),
                loaded.Select(s => (s.Name, s.Group, s.Identifier, s.IsExtended, s.DataLengthCode, s.OriginalStartBit, s.Length, s.ByteOrder, s.DataFormat, s.Scale, s.Offset, s.Minimum, s.Maximum, s.Units)));
            // Speed, which is Motorola from bit 7 over 16 bits, ends at bit 8, while the Intel
            // signals keep 16 and 0.
            Assert.Equal(new uint[] { 8, 16, 0 }, loaded.Select(s => s.StartBit));
        }

        private static CanFdFullSignal Signal(string name, string group, uint identifier, bool extended, uint startBit, uint length, ByteOrder byteOrder,
            DataFormat format, double scale, double offset, double minimum, double maximum, string units)
        {
            return new CanFdFullSignal
            {
                Name = name, Group = group, Identifier = identifier, IsExtended = extended, DataLengthCode = 8, StartBit = startBit, Length = length,
                ByteOrder = byteOrder, DataFormat = format, Scale = scale, Offset = offset, Minimum = minimum, Maximum = maximum, Units = units
            };
        }
    }
}
