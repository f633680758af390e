/*
 * Keeps one bus's mode, title, rates and two flags as bindable properties that raise
 * PropertyChanged only on a real change. Opt-in JSON saves and restores just the six JsonProperty
 * members; the rate lists and Setup are not saved. A mode change is broadcast on the default
 * messenger unless Setup is true.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CanGatewaySetup.Messages;
using CanGatewaySetup.Properties;

namespace CanGatewaySetup.ViewModels
{
    /// <summary>
    /// The settings of one CAN bus of the gateway, saved with the setup.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class BusConfigCanFdViewModel : ViewModelBase
    {
        #region Member Variables

        private bool? canFdMode;
        private string title;
        /// <summary>
        /// Both defaults are entries of the lists below, so a new bus starts on a listed rate; the
        /// setters accept any string.
        /// </summary>
        private string selectedBusRate = Resources.Rate500;
        private string selectedDataRate = Resources.Rate2000;
        private bool termination;
        private bool acknowledgement;

        #endregion

        #region Properties

        /// <summary>
        /// Built per instance from resource strings and not saved, so a restored bus gets the lists
        /// current at construction.
        /// </summary>
        public ObservableCollection<string> BusRates { get; } = new ObservableCollection<string>(new[] { Resources.Rate125, Resources.Rate250, Resources.Rate500, Resources.Rate1000 });

        public ObservableCollection<string> DataRates { get; } = new ObservableCollection<string>(new[] { Resources.Rate1000, Resources.Rate2000, Resources.Rate3000, Resources.Rate4000 });

        /// <summary>
        /// Set while the settings are being restored, so that no change is broadcast.
        /// </summary>
        public bool Setup { get; set; }

        [JsonProperty]
        public bool? CanFdMode
        {
            get => canFdMode;
            set
            {
                // Set returns false for an unchanged value, so assigning the same value, or any
                // value while Setup is true, sends nothing. The flag sent is value == true, so
                // null and false both send false: going from true to null sends false.
                if (Set(nameof(CanFdMode), ref canFdMode, value) && !Setup)
                {
                    Messenger.Default.Send(CanModeChangedMessage.Create(this, value == true));
                }
            }
        }

        [JsonProperty]
        public string Title
        {
            get => title;
            set => Set(nameof(Title), ref title, value);
        }

        [JsonProperty]
        public string SelectedBusRate
        {
            get => selectedBusRate;
            set => Set(nameof(SelectedBusRate), ref selectedBusRate, value);
        }

        [JsonProperty]
        public string SelectedDataRate
        {
            get => selectedDataRate;
            set => Set(nameof(SelectedDataRate), ref selectedDataRate, value);
        }

        [JsonProperty]
        public bool Termination
        {
            get => termination;
            set => Set(nameof(Termination), ref termination, value);
        }

        [JsonProperty]
        public bool Acknowledgement
        {
            get => acknowledgement;
            set => Set(nameof(Acknowledgement), ref acknowledgement, value);
        }

        #endregion
    }
}
