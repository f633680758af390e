/*
 * Reports the outcome of the vehicle picker: the chosen make, model and ticked signals. Cancelling
 * sends all three as null.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.CanPackage;
using System.Collections.Generic;

namespace Melmevo.VehicleCanDatabaseControls.Messages
{
    public class VehiclePickerMessage : MessageBase
    {
        public Manufacturer Make { get; }
        public Model Model { get; }
        /// <summary>
        /// Holds the list reference that was passed in, not a copy of it.
        /// </summary>
        public List<Signal> Signals { get; }

        private VehiclePickerMessage(object sender, Manufacturer make, Model model, List<Signal> signals) : base(sender)
        {
            Make = make;
            Model = model;
            Signals = signals;
        }

        public static VehiclePickerMessage Create(object sender, Manufacturer make, Model model, List<Signal> signals)
        {
            return new VehiclePickerMessage(sender, make, model, signals);
        }
    }
}
