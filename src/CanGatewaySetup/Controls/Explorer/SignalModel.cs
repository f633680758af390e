/*
 * Leaf node wrapping one CanFdFullSignal. The signal constructor makes the node selectable and
 * copies the signal's name once. Replacing Signal later leaves Name unchanged.
 */
using CanGatewaySetup.Classes;
using Newtonsoft.Json;
using Melmevo.DataSource;

namespace CanGatewaySetup.Controls.Explorer
{
    [JsonObject]
    public sealed class SignalModel : TreeNodeModel
    {
        private CanFdFullSignal signal;

        [JsonConstructor]
        public SignalModel()
        {
        }

        public SignalModel(CanFdFullSignal canFullSignal)
        {
            signal = canFullSignal;
            Name = signal.Name;
            IsSelectable = true;
        }

        public CanFdFullSignal Signal
        {
            get => signal;
            set
            {
                // Uses ==, so assigning the same signal again raises no notification.
                if (value == signal)
                    return;

                signal = value;
                NotifyPropertyChanged();
            }
        }
    }
}
