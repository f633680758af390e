/*
 * Holds serial port settings for binding: a fixed baud rate list, two localised mode labels, and
 * the current selections with their defaults. Visibility follows the workflow, so the view is
 * shown only when a SetWorkflowMessage selects wheel speeds. The properties are plain
 * auto-properties, so the handler raises their change notifications by hand.
 */
using System.Collections.ObjectModel;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CanGatewaySetup.Enums;
using CanGatewaySetup.Messages;
using CanGatewaySetup.Properties;

namespace CanGatewaySetup.ViewModels
{
    public class SerialConfigViewModel : ViewModelBase
    {
        private static readonly string[] baudRates =
        {
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "230400",
            "460800"
        };

        public ObservableCollection<string> BaudRates { get; set; } = new ObservableCollection<string>(baudRates);
        /// <summary>
        /// The mode labels come from localised resources.
        /// </summary>
        public ObservableCollection<string> Modes { get; set; } = new ObservableCollection<string>(new[]
            {
                Resources.SerialMode1,
                Resources.SerialMode2
            });

        public string SelectedBaudRate { get; set; } = "115200";
        public string SelectedMode { get; set; } = "CSV";
        public Visibility Display { get; set; } = Visibility.Collapsed;

        public SerialConfigViewModel()
        {
            Messenger.Default.Register<SetWorkflowMessage>(this, Handle);
        }

        private void Handle(SetWorkflowMessage message)
        {
            // Any workflow other than WheelSpeeds hides the settings. Raising all three properties
            // makes bindings re-read the current selections along with the new visibility.
            Display = message.Workflow == WorkflowConfiguration.WheelSpeeds ? Visibility.Visible : Visibility.Collapsed;
            RaisePropertyChanged(nameof(Display));
            RaisePropertyChanged(nameof(SelectedBaudRate));
            RaisePropertyChanged(nameof(SelectedMode));
        }
    }
}
