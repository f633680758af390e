/*
 * Tests the vehicle picker view model against a package file in the temp folder. Each test's
 * constructor writes a small two-maker package as JSON and collects every VehiclePickerMessage
 * sent on the default messenger. The picker reads the file once DatabaseFilename is set and
 * filters makes and models by StartsWithFilter. Its Select and Cancel commands send the outcome as
 * a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CanGatewaySetup.Classes;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.CanPackage;
using Melmevo.VehicleCanDatabaseControls.Messages;
using Melmevo.VehicleCanDatabaseControls.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace CanGatewaySetup.Tests
{
    // J9: the vehicle CAN database picker of part 2, on a package file written here.
    public class VehiclePickerTests : IDisposable
    {
        private readonly string packageFile = Path.Combine(Path.GetTempPath(), $"package-{Guid.NewGuid():N}.json");
        private readonly List<VehiclePickerMessage> received = new List<VehiclePickerMessage>();

        public VehiclePickerTests()
        {
            // Only Audi has signals starting with "Wheel Speed", and only its A4 does, so Tesla
            // and the A8 show how makes and models without a match drop out.
            var package = new PackageData
            {
                FileFormatVersion = 2,
                Version = 17,
                Manufacturers =
                {
                    new Manufacturer
                    {
                        Name = "Audi",
                        Models =
                        {
                            new Model { Name = "A4", Signals = { new Signal { Type = "Wheel Speed FL" }, new Signal { Type = "Wheel Speed FR" }, new Signal { Type = "Engine Speed" } } },
                            new Model { Name = "A8", Signals = { new Signal { Type = "Engine Speed" } } }
                        }
                    },
                    new Manufacturer { Name = "Tesla", Models = { new Model { Name = "S", Signals = { new Signal { Type = "Battery Voltage" } } } } }
                }
            };
            File.WriteAllText(packageFile, JsonConvert.SerializeObject(package));
            Messenger.Default.Register<VehiclePickerMessage>(this, m => received.Add(m));
        }

        public void Dispose()
        {
            File.Delete(packageFile);
        }

        [Fact]
        public void StartsWithFilterKeepsMatchingMakesAndModelsAndSelectSendsTheChoice()
        {
            var picker = new VehiclePickerViewModel { StartsWithFilter = "Wheel Speed" };
            picker.DatabaseFilename = packageFile;

            // The version text joins FileFormatVersion 2 and Version 17.
            Assert.Equal("Vehicle database version 2.17", picker.VehicleDatabaseVersion);
            Assert.Equal(new[] { "Audi" }, picker.Manufacturers.Select(m => m.Name));
            picker.SelectedManufacturer = picker.Manufacturers[0];
            Assert.Equal(new[] { "A4" }, picker.FilteredModels.Select(m => m.Name));
            // Select stays disabled until a model is chosen.
            Assert.False(picker.SelectCommand.CanExecute(null));

            picker.SelectedModel = picker.FilteredModels[0];
            // Only the signals that match the filter start out selected, and only those go into
            // the sent message.
            Assert.Equal(new[] { true, true, false }, picker.AdaptedSignals.Select(s => s.IsSelected));
            picker.SelectCommand.Execute(null);

            var message = Assert.Single(received);
            Assert.Equal("Audi", message.Make.Name);
            Assert.Equal("A4", message.Model.Name);
            Assert.Equal(new[] { "Wheel Speed FL", "Wheel Speed FR" }, message.Signals.Select(s => s.Type));
        }

        // J14: Generate output writes each vehicle signal's encrypted data, so every signal of the example database has some.
        [Fact]
        public void ExampleDatabaseGivesEachPickedSignalItsEncryptedData()
        {
            var folder = AppContext.BaseDirectory;
            // Walks up from the test binaries to the folder that holds the solution, to find the
            // bundled package. If no ancestor has it, GetDirectoryName returns null and
            // Path.Combine throws.
            while (!File.Exists(Path.Combine(folder, "CanGatewaySetup.sln")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            // The copy overwrites the JSON package the constructor wrote. The expected count of 4
            // belongs to the first filtered model of this bundled database.
            File.Copy(Path.Combine(folder, "src", "CanGatewaySetup", "VehicleDatabase", "package.ENC.CAN"), packageFile, true);
            var picker = new VehiclePickerViewModel { StartsWithFilter = "Wheel Speed" };
            picker.DatabaseFilename = packageFile;

            picker.SelectedManufacturer = picker.Manufacturers[0];
            picker.SelectedModel = picker.FilteredModels[0];
            picker.SelectCommand.Execute(null);

            var signals = Assert.Single(received).Signals.Select(s => s.ToFdFullSignal()).ToList();
            Assert.Equal(4, signals.Count);
            Assert.All(signals, s => Assert.NotEmpty(s.EncryptedData));
        }

        // J16: the update check at start asks for the database version; a package that can't be read is an empty database.
        [Fact]
        public void UnreadablePackageIsAnEmptyDatabaseOfVersionZero()
        {
            File.WriteAllBytes(packageFile, new byte[] { 0x8B, 0x00, 0x42, 0xFF });
            var picker = new VehiclePickerViewModel { DatabaseFilename = packageFile };
            var query = QueryVehicleDbVersionMessage.Create(this);

            Messenger.Default.Send(query);

            // The picker answers the version query on the sent message itself, so its fields are
            // read after Send returns. The unreadable file gives 0 and 0.
            Assert.Equal((0, 0), (query.FileFormat, (int)query.Version));
            Assert.Equal("Vehicle database version 0.0", picker.VehicleDatabaseVersion);
            Assert.Empty(picker.Manufacturers);
        }

        [Fact]
        public void CancelSendsNoModel()
        {
            new VehiclePickerViewModel().CancelCommand.Execute(null);

            // Cancel still sends exactly one message, with a null Model, and needs no database
            // file.
            Assert.Null(Assert.Single(received).Model);
        }
    }
}
