/*
 * Wraps a Signal with a changeable selection flag so a list can show each signal's type and let
 * the user tick it. The wrapped signal is handed back unchanged through SourceSignal.
 */
using Melmevo.CanPackage;

namespace Melmevo.VehicleCanDatabaseControls.Classes
{
    public class SignalAdapter
    {
        private readonly Signal sourceSignal;

        private SignalAdapter(Signal signal, bool isSelected)
        {
            sourceSignal = signal;
            IsSelected = isSelected;
        }

        public static SignalAdapter Create(Signal signal, bool isSelected)
        {
            return new SignalAdapter(signal, isSelected);
        }

        public string Type => sourceSignal.Type;

        public bool IsSelected { get; set; }

        public Signal SourceSignal()
        {
            return sourceSignal;
        }
    }
}
