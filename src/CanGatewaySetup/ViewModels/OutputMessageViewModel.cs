/*
 * A view model for one outgoing message in the gateway's output table, holding its identifier,
 * extended flag, name, signals and bit usage for binding. A subscription on the signal collection
 * re-raises ContainsMultiplex whenever signals are added or removed, and the Signals setter moves
 * that subscription to a replacement collection. The name comes from resources for wheel messages,
 * otherwise from the explicit value or the first signal's group. The commands only send messenger
 * messages (remove, validate identifier, validate name), leaving the actual work to whichever
 * recipient handles them.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.DataSource;
using CanGatewaySetup.Messages;
using CanGatewaySetup.Enums;
using CanGatewaySetup.Classes;
using System.Collections.Generic;
using System.Windows.Controls;
using CanGatewaySetup.Properties;

namespace CanGatewaySetup.ViewModels
{
    [JsonObject]
    public sealed class OutputMessageViewModel : ViewModelBase
    {
        #region Member Variables

        private uint sourceMessageId;
        private uint identifier;
        private bool extended;
        private uint usedBits;
        private uint consumedBits;
        
        private RelayCommand removeMessageCommand;
        private RelayCommand validateIdentifierCommand;
        private RelayCommand<TextChangedEventArgs> validateMessageNameCommand;

        /// <summary>
        /// Starts empty and is only written through the public setter.
        /// </summary>
        private string identifierValidationText = string.Empty;
        private string name;
        private string messageNameValidationText = string.Empty;
        /// <summary>
        /// New messages can be removed unless a caller clears this.
        /// </summary>
        private bool isRemovable = true;
        private List<BitWrapper> signalPositions;
        private ObservableCollection<OutputSignalViewModel> signals;

        #endregion

        #region Constructors

        public OutputMessageViewModel()
        {
            // Going through the Signals getter creates the collection on first use before
            // subscribing.
            Signals.CollectionChanged += Signals_CollectionChanged;
        }

        ~OutputMessageViewModel()
        {
            Signals.CollectionChanged -= Signals_CollectionChanged;
        }

        private void Signals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(ContainsMultiplex));
        }

        #endregion

        #region Properties

        public bool IsRemovable
        {
            get => isRemovable;
            set => Set(nameof(IsRemovable), ref isRemovable, value);
        }

        /// <summary>
        /// True when any signal's source multiplexor type differs from NotSet. An empty collection
        /// gives false. A null signal or null SourceSignal yields a null type, which also counts as
        /// different from NotSet.
        /// </summary>
        public bool ContainsMultiplex => Signals?.Any(s => s?.SourceSignal?.MultiplexorType != MultiplexorType.NotSet) ?? false;

        public bool Extended
        {
            get => extended;
            set => Set(nameof(Extended), ref extended, value);
        }

        public uint Identifier
        {
            get => identifier;
            set => Set(nameof(Identifier), ref identifier, value);
        }

        /// <summary>
        /// Used for encrypted messages, this is the message id of the source CAN FD 64 message that
        /// needs to be sourced due to the amount of bits required by the number of signals added.
        /// </summary>
        public uint SourceMessageId
        {
            get => sourceMessageId;
            set => Set(nameof(SourceMessageId), ref sourceMessageId, value);
        }

        public uint UsedBits
        {
            // While any signal is encrypted, the fixed wheel-speed length is reported instead of
            // the stored count. The setter still stores and notifies the value.
            get => ContainsEncrypted ? Constants.WheelSpeedOutboundSignalLength : usedBits;
            set => Set(nameof(UsedBits), ref usedBits, value);
        }

        public uint ConsumedBits
        {
            get => consumedBits;
            set => Set(nameof(ConsumedBits), ref consumedBits, value);
        }

        public ObservableCollection<OutputSignalViewModel> Signals
        {
            // Created lazily, so the getter never returns null.
            get => signals ?? (signals = new ObservableCollection<OutputSignalViewModel>());
            set
            {
                // The handler is detached from the old collection before the swap. If value is
                // null, the getter on the next line creates a fresh empty collection and the
                // handler is attached to that.
                Signals.CollectionChanged -= Signals_CollectionChanged;
                Set(nameof(Signals), ref signals, value);
                Signals.CollectionChanged += Signals_CollectionChanged;
            }
        }

        // For presentation in the table
        public string Name
        {
            get
            {
                // Wheel messages take their name from the resource key "WheelName" followed by the
                // enum member name. Any stored name is ignored for them.
                if (Wheel != WheelLocation.NonWheel)
                {
                    return Resources.ResourceManager.GetString($"WheelName{Wheel}");
                }
                // If the name hasn't been explicitly set, and if any signal is already added, use the group name
                // of the first signal as the message name.
                if (Signals.Any() && string.IsNullOrEmpty(name))
                {
                    // The group name is written straight into the field without notification. It
                    // then stays fixed even if the signals change later, until Name is set again.
                    name = Signals.First().SourceSignal.Group;
                }

                return name;
            }
            set => Set(nameof(Name), ref name, value);
        }

        public string IdentifierValidationText
        {
            get => identifierValidationText;
            set => Set(nameof(IdentifierValidationText), ref identifierValidationText, value);
        }

        public string MessageNameValidationText
        {
            get => messageNameValidationText;
            set => Set(nameof(MessageNameValidationText), ref messageNameValidationText, value);
        }

        /// <summary>
        /// Every signal must have a non-null SourceSignal here, or the lambda throws.
        /// </summary>
        public bool ContainsEncrypted => Signals.Any() && Signals.Any(s => s.SourceSignal.IsEncrypted);

        public WheelLocation Wheel { get; set; }

        public List<BitWrapper> SignalPositions
        {
            get => signalPositions;
            set => Set(nameof(SignalPositions), ref signalPositions, value);
        }

        #endregion

        #region Commands

        public RelayCommand RemoveMessageCommand
            => removeMessageCommand ?? (removeMessageCommand = new RelayCommand(RemoveMessageExecute));

        /// <summary>
        /// Only a request is sent. This view model does not remove itself from any collection.
        /// </summary>
        private void RemoveMessageExecute()
            => Messenger.Default.Send(RemoveOutputMessage.Create(this));

        public RelayCommand ValidateIdentifierCommand
            => validateIdentifierCommand ?? (validateIdentifierCommand = new RelayCommand(ValidateIdentifierExecute));

        private void ValidateIdentifierExecute()
        {
            // The validation message goes out first, then Extended is derived from the identifier.
            // Example: 2048 gives true, 2047 gives false, and 536870912 is beyond 29 bits and also
            // gives false.
            Messenger.Default.Send(OutputMessageValidationMessage.Create(this, nameof(Identifier)));
            // 11 bit IDs can have value from 0-2047, 29 bit from 0-536870911
            Extended = Identifier > 2047 && Identifier <= 536870911;
        }

        public RelayCommand<TextChangedEventArgs> ValidateMessageNameCommand
            => validateMessageNameCommand ?? (validateMessageNameCommand = new RelayCommand<TextChangedEventArgs>(ValidateMessageNameExecute));

        private void ValidateMessageNameExecute(TextChangedEventArgs textChangedEventArgs)
        {
            // A wheel column shows its wheel's name, which is not edited there
            if (Wheel != WheelLocation.NonWheel)
            {
                return;
            }

            // If the event did not come from a TextBox, the name sent for validation is null.
            string newText = (textChangedEventArgs.Source as TextBox)?.Text;
            Messenger.Default.Send(OutputMessageValidationMessage.Create(this, nameof(Name), newText));
        }

        #endregion
    }
}
