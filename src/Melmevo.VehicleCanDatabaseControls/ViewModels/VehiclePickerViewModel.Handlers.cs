/*
 * Answers a version query by writing into the message, loading the database first when none is
 * loaded and loading is allowed.
 */
using System.IO;
using Melmevo.VehicleCanDatabaseControls.Messages;

namespace Melmevo.VehicleCanDatabaseControls.ViewModels
{
    public partial class VehiclePickerViewModel
    {
        private void Handle(QueryVehicleDbVersionMessage message)
        {
            if (packageData == null && LoadDatabaseCommandCanExecute())
            {
                LoadDatabaseCommandExecute();
            }

            // If loading did not happen or failed, version and format stay 0.
            message.Version = packageData?.Version ?? 0;
            message.FileFormat = packageData?.FileFormatVersion ?? 0;
            message.Folder = Path.GetDirectoryName(DatabaseFilename);
        }
    }
}
