/*
 * Carries nothing beyond its sender. The picker view model answers it by reloading the database
 * file if that file exists.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Melmevo.VehicleCanDatabaseControls.Messages
{
    public class ReloadVehicleDbMessage : MessageBase
    {
        private ReloadVehicleDbMessage(object sender) : base(sender)
        {
        }

        public static ReloadVehicleDbMessage Create(object sender)
        {
            return new ReloadVehicleDbMessage(sender);
        }
    }
}
