/*
 * Backs an editor where a user adjusts a source CAN signal and the output signal derived from it,
 * then saves or discards the edits. SetSourceSignals first resolves unsaved edits, then loads
 * clones of the inbound view models, keeps pristine clones for reverting, and marks bit positions
 * already held by the output signal. SaveExecute sends the edited pair, and CancelExecute the
 * pristine pair, through the MvvmLight messenger with CurrentId as the token; both then reset
 * CurrentId to zero. The loading flag is raised during setup so the unit-text, output-property and
 * validation handlers ignore programmatic changes. Typed unit text goes through UnitConverter into
 * both view models and the from/to unit selections.
 */
using Melmevo.DataSource;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CanGatewaySetup.Classes;
using CanGatewaySetup.Messages;
using System.Collections.ObjectModel;
using System.Reflection;
using CanGatewaySetup.Enums;
using System.Text;
using DataFormat = Melmevo.DataSource.DataFormat;

namespace CanGatewaySetup.ViewModels
{
    public class SignalConverterViewModel : ViewModelBase
    {
        public ConverterSignalViewModel SourceSignalViewModel
        {
            get
            {
                return sourceSignalViewModel;
            }
            set
            {
                Set(ref sourceSignalViewModel, value);
            }
        }
        public ConverterSignalViewModel OutputSignalViewModel
        {
            get
            {
                return outputSignalViewModel;
            }
            set
            {
                Set(ref outputSignalViewModel, value);
            }
        }
        public RelayCommand<MouseButtonEventArgs> MouseUpCommand
        {
            get
            {
                // Each command is built on first access and cached in its backing field, so
                // bindings keep getting the same instance; the other command properties follow
                // this pattern.
                return mouseUpCommand ?? (mouseUpCommand = new RelayCommand<MouseButtonEventArgs>(MouseUp));
            }
        }
        public RelayCommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new RelayCommand(CancelExecute));
            }
        }
        public RelayCommand SaveCommand
        {
            get
            {
                return saveCommand ?? (saveCommand = new RelayCommand(SaveExecute));
            }
        }
        public RelayCommand<string> PinnedChangedCommand
        {
            get
            {
                return pinnedChangedCommand ?? (pinnedChangedCommand = new RelayCommand<string>(PinnedChangedExecute));
            }
        }
        public RelayCommand<long> VisualisedBitClickedCommand
        {
            get
            {
                return visualisedBitClickedCommand ?? (visualisedBitClickedCommand = new RelayCommand<long>(VisualisedBitClickedExecute));
            }
        }

        public RelayCommand<TextChangedEventArgs> ConvertUnitsCommand
        {
            get
            {
                return convertUnitsCommand ?? (convertUnitsCommand = new RelayCommand<TextChangedEventArgs>(ConvertUnits));
            }
        }

        public RelayCommand<RoutedEventArgs> ControlLoadedCommand
        {
            get
            {
                return controlLoadedCommand ?? (controlLoadedCommand = new RelayCommand<RoutedEventArgs>(ControlLoaded));
            }
        }

        public RelayCommand<SelectionChangedEventArgs> UnitsSelectedCommand
        {
            get
            {
                return unitsSelectedCommand ?? (unitsSelectedCommand = new RelayCommand<SelectionChangedEventArgs>(UnitsSelected));
            }
        }

        public RelayCommand<string> ShowFactorOffsetExplanationCommand
        {
            get
            {
                return showFactorOffsetExplanationCommand ?? (showFactorOffsetExplanationCommand = new RelayCommand<string>(ShowFactorOffsetExplanationExecute));
            }
        }

        public bool ShowFactorOffsetExplanation
        {
            get
            {
                return showFactorOffsetExplanation;
            }
            set
            {
                Set(ref showFactorOffsetExplanation, value);
            }
        }

        /// <summary>
        /// Works as a two-step handshake: a value that isn't a boolean, such as "Save" or "Cancel",
        /// is only stored in state, and a later "true" or "false" sets ShowFactorOffsetExplanation
        /// and then runs the stored action. For example, "Save" followed by "false" hides the
        /// explanation and then calls SaveExecute.
        /// </summary>
        private void ShowFactorOffsetExplanationExecute(string value)
        {
            if (bool.TryParse(value, out bool parsedValue))
            {
                ShowFactorOffsetExplanation = parsedValue;

                if (string.Equals(state, "Save")) SaveExecute();
                if (string.Equals(state, "Cancel")) CancelExecute();

                // Clearing state makes the deferred Save or Cancel run once, not again on the next
                // boolean value.
                state = string.Empty;
            }
            else
            {
                // Any non-boolean string lands here, but only the exact strings "Save" and
                // "Cancel" trigger an action later.
                state = value;
            }
        }

        public ObservableCollection<UnitCategoryAdapter> UnitsItems
        {
            get
            {
                return unitsItems;
            }
            set
            {
                Set(ref unitsItems, value);
            }
        }

        public UnitCategory FromUnitCategory
        {
            get
            {
                return fromUnitCategory;
            }
            set
            {
                Set(ref fromUnitCategory, value);
            }
        }

        public Units FromUnit
        {
            get
            {
                return fromUnit;
            }
            set
            {
                // Set returns false when the value is unchanged, so the converter is only updated
                // on a real change. The category is copied along with the unit, so
                // FromUnitCategory must already hold the matching category when FromUnit is
                // assigned, as RefreshContextMenus does.
                if (!Set(ref fromUnit, value)) return;

                this.unitConverter.FromUnitCategory = this.FromUnitCategory;
                this.unitConverter.FromUnit = this.FromUnit;
            }
        }
        public UnitCategory ToUnitCategory
        {
            get
            {
                return toUnitCategory;
            }
            set
            {
                Set(ref toUnitCategory, value);
            }
        }
        public Units ToUnit
        {
            get
            {
                return toUnit;
            }
            set
            {
                // Same rule as FromUnit: assign ToUnitCategory before ToUnit, and an unchanged
                // unit leaves the converter untouched.
                if (!Set(ref toUnit, value)) return;

                this.unitConverter.ToUnitCategory = this.ToUnitCategory;
                this.unitConverter.ToUnit = this.ToUnit;
            }
        }
        /// <summary>
        /// Identifies the sender whose signal is open and serves as the messenger token for
        /// SignalConvertedMessage; zero means nothing is open, which makes CancelExecute return at
        /// once.
        /// </summary>
        public long CurrentId { get; private set; }

        public string ValidationText
        {
            get
            {
                return validationText;
            }
            set
            {
                Set(ref validationText, value);
            }
        }

        public ObservableCollection<BitWrapper> BitPositions
        {
            get
            {
                return bitPositions;
            }

            // Private so the collection is only replaced through SetBitPositions; each replacement
            // re-runs the overlap check that fills ValidationText.
            private set
            {
                Set(ref bitPositions, value);
                Validate();
            }
        }
        public BitmapImage PinnedImage
        {
            get
            {
                return pinnedImage;
            }
            set
            {
                Set(ref pinnedImage, value);
            }
        }

        public bool ConversionLimitReached
        {
            get
            {
                return conversionLimitReached;
            }
            set
            {
                Set(ref conversionLimitReached, value);
            }
        }

        public SignalConverterViewModel()
        {
            UnitsItems = new ObservableCollection<UnitCategoryAdapter>(GenerateUnitsItems());
            this.unitConverter = new UnitConverter();

            // Lets this view model accept or reject property changes reported through
            // PropertyChangeValidationMessage; see Handle.
            Messenger.Default.Register<PropertyChangeValidationMessage>(this, Handle);
        }

        private void ConvertUnits(TextChangedEventArgs e)
        {
            var textBox = e.Source as TextBox;
            // Text changes during ControlLoaded or SetSourceSignals are ignored, so filling the
            // boxes doesn't trigger a conversion.
            if (textBox == null || this.loading) return;

            e.Handled = true;

            // The box is identified by its Name; a box matching neither constant is marked handled
            // but does nothing else.
            if (string.Equals(textBox.Name, Constants.InboundUnitsTextBox))
            {
                // A refresh runs unless the inbound units match both the pristine copy and the CAN
                // signal's own units; when both match, nothing is converted.
                if (!string.Equals(SourceSignalViewModel.Units, pristineSourceSignalViewModel.Units) ||
                    !string.Equals(sourceSignalViewModel.Units, sourceCanSignal.Units))
                    RefreshContextMenus();
            }
            if (string.Equals(textBox.Name, Constants.OutboundUnitsTextBox))
            {
                // The outbound check compares against the pristine output copy and, like the
                // inbound branch, against the source CAN signal's units.
                if (!string.Equals(this.OutputSignalViewModel.Units, pristineOutputSignalViewModel.Units) ||
                    !string.Equals(outputSignalViewModel.Units, sourceCanSignal.Units))
                    RefreshContextMenus();
            }
        }

        private void RefreshContextMenus()
        {
            // Both unit strings are converted together, so an edit on either side recomputes the
            // conversion for the pair.
            UnitConversion conversion = this.unitConverter.Convert(sourceSignalViewModel.Units, this.outputSignalViewModel.Units);

            // An invalid conversion leaves both view models and the unit selections exactly as
            // they were.
            if (!conversion.IsValid) return;

            // The same conversion is applied to both sides; the flag is false for the source and
            // true for the output.
            SourceSignalViewModel.ApplyUnitConversion(conversion, false);
            this.OutputSignalViewModel.ApplyUnitConversion(conversion, true);

            // Sides the converter didn't recognise show Custom instead of whatever the converter
            // last held. Categories are assigned before units because the unit setters copy the
            // current category into the converter.
            this.FromUnitCategory = !conversion.InputRecognised ? UnitCategory.Custom : this.unitConverter.FromUnitCategory;
            this.FromUnit = !conversion.InputRecognised ? Units.Custom : this.unitConverter.FromUnit;
            this.ToUnitCategory = !conversion.OutputRecognised ? UnitCategory.Custom : this.unitConverter.ToUnitCategory;
            this.ToUnit = !conversion.OutputRecognised ? Units.Custom : this.unitConverter.ToUnit;
        }

        private List<UnitCategoryAdapter> GenerateUnitsItems()
        {
            // Custom is left out of both lists; it only appears as the selection for unrecognised
            // text in RefreshContextMenus.
            var allUnits = Enum.GetValues(typeof(Units)).Cast<Units>().Where(u => u != Units.Custom).ToList();

            // Each category gets the units whose enum member carries a UnitCategoryAttribute
            // naming that category, found by reflection. Every Units member other than Custom
            // needs that attribute, because its Category is read without a null check.
            return Enum.GetValues(typeof(UnitCategory)).Cast<UnitCategory>().Where(c => c != UnitCategory.Custom)
                .Select(i => UnitCategoryAdapter.Create(i, allUnits.Where(u => u.GetType().GetMember(u.ToString()).First().GetCustomAttribute<UnitCategoryAttribute>().Category == i)
                                                      .Select(x => UnitAdapter.Create(x)).ToList())).ToList();
        }

        private void UnitsSelected(SelectionChangedEventArgs e)
        {
            var listBox = e.Source as ListBox;
            if (listBox == null) return;

            // Events with no added item, such as pure deselection, are ignored; only the first
            // added item is used.
            if (e.AddedItems.Count < 1 || !(e.AddedItems[0] is UnitAdapter unitItem)) return;

            // The chosen unit's Name becomes the Units text of the signal on the side matching the
            // list box name.
            if (string.Equals(listBox.Name, Constants.InboundUnitsListBox))
                this.SourceSignalViewModel.Units = unitItem.Name;
            if (string.Equals(listBox.Name, Constants.OutboundUnitsListBox))
                this.OutputSignalViewModel.Units = unitItem.Name;
        }

        private void ControlLoaded(RoutedEventArgs e)
        {
            // The loading flag brackets the initial refresh so ConvertUnits, the output
            // PropertyChanged handler and Handle treat the resulting changes as setup rather than
            // user edits.
            this.loading = true;
            this.unitConverter.SetUnitCategories(SourceSignalViewModel.Units, this.OutputSignalViewModel.Units);
            RefreshContextMenus();
            this.loading = false;
        }

        private void UpdateMinMaxValues()
        {
            this.OutputSignalViewModel.Minimum = CalculateMinimum();
            this.OutputSignalViewModel.Maximum = CalculateMaximum();
        }

        public void SetSourceSignals(CanFdFullSignal canFdFullSignal, ConverterSignalViewModel inboundSourceSignalViewModel, ConverterSignalViewModel inboundOutputSignalViewModel, long senderId, List<BitWrapper> inboundBitPositions, bool conversionLimitReached, bool isPadded)
        {
            // Unsaved edits to the current pair are resolved before anything is replaced: Cancel
            // keeps the current signal open, Yes saves it first, and No continues without saving.
            var saveCancelConfirmResult = ConfirmSaveCancel();
            if (saveCancelConfirmResult == MessageBoxResult.Cancel) return;

            this.loading = true;
            // CurrentId changes only after the confirmation, so a save triggered by it goes out
            // with the previous id.
            CurrentId = senderId;
           
            this.sourceCanSignal = canFdFullSignal;

            //Detach the PropertyChanged event on the output VM if the VM is already defined and a new signal is loaded
            if (this.OutputSignalViewModel != null)
            {
                // Unhooking before the view model is replaced stops the old instance from still
                // driving this handler.
                this.OutputSignalViewModel.PropertyChanged -= OutputSignalViewModel_PropertyChanged;
            }

            // The inbound view models are cloned; a null inbound, or a Clone result that isn't a
            // ConverterSignalViewModel, falls back to one built from the CAN signal, pinnable on
            // the output side.
            this.SourceSignalViewModel = inboundSourceSignalViewModel?.Clone() as ConverterSignalViewModel
                ?? ConverterSignalViewModel.Create(this.sourceCanSignal);
            this.OutputSignalViewModel = inboundOutputSignalViewModel?.Clone() as ConverterSignalViewModel
                ?? ConverterSignalViewModel.CreatePinnable(this.sourceCanSignal, true);

            //Attach PropertyChanged on the output VM so changes to it are handled
            this.OutputSignalViewModel.PropertyChanged += OutputSignalViewModel_PropertyChanged;

            // These pristine clones feed the restore in CancelExecute and the comparisons in
            // ConvertUnits, and are what a cancel sends back.
            this.pristineSourceSignalViewModel = this.SourceSignalViewModel.Clone() as ConverterSignalViewModel;
            this.pristineOutputSignalViewModel = this.OutputSignalViewModel.Clone() as ConverterSignalViewModel;

            // Every bit is reset, matching ones selected and all others deselected, so selection
            // from a previously loaded signal doesn't carry over.
            foreach (var bit in inboundBitPositions)
            {
                //Select any packed signal positions that are already allocated to this signal
                bit.IsSelected = bit.Names.Contains(this.OutputSignalViewModel.Name);
            }

            SetBitPositions(inboundBitPositions);

            // Shows the lock image for the loaded pin state; the same method backs
            // PinnedChangedCommand.
            PinnedChangedExecute(this.OutputSignalViewModel.IsPinned ? Constants.PinnedStateLocked : Constants.PinnedStateUnlocked);

            ConversionLimitReached = conversionLimitReached;

            // Padding is forced when the caller says so, or for Intel byte order when any unusable
            // bit is tagged with this sender's id.
            this.OutputSignalViewModel.IsPadded = isPadded ||
                (this.OutputSignalViewModel.ByteOrder == ByteOrder.Intel &&
                inboundBitPositions.Any(b => b.IsUnusable && b.Ids.Contains(this.CurrentId)));

            if (!this.OutputSignalViewModel.IsPinned)
            {
                //Calculate the start bit of the unpinned signal every time the signals are set
                this.OutputSignalViewModel.StartBit = IocProvider.Instance.StartBitService.DetermineSignalStartBit(inboundBitPositions, this.OutputSignalViewModel).Ui;
                // The recalculated start bit comes from setup, not the user, so MarkClean keeps it
                // from counting as an unsaved edit in ConfirmSaveCancel.
                this.OutputSignalViewModel.MarkClean();
            }

            // After a Yes in the confirmation the previous signal was saved, so listeners are told
            // the converter's content changed.
            if (saveCancelConfirmResult == MessageBoxResult.Yes)
                Messenger.Default.Send(SignalChangedInConverterMessage.Create(this));

            this.loading = false;
        }

        public void SetBitPositions(List<BitWrapper> wrappedBits)
        {
            //Set the bits depending on the bus
            int bitsToUse = IocProvider.Instance.OutboundBusViewModel.CanFdMode == true ? Constants.MaximumFdMessageLength : Constants.MaximumStdMessageLength;
            // CanFdMode is compared with true, so any other value picks the standard length; Take
            // returns every bit when fewer are supplied.
            BitPositions = new ObservableCollection<BitWrapper>(wrappedBits.Take(bitsToUse).ToList());
            
            RaisePropertyChanged("BitPositions");
        }

        private void OutputSignalViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes made while loading, such as the start bit set in SetSourceSignals, are not
            // acted on or forwarded.
            if (this.loading) return;

            // The position in this list picks the handling: 0 ValueType, 1 Length, 2 StartBit, 3
            // IsPinned; any other property name returns below.
            int idx = new[] { "ValueType", "Length", "StartBit", "IsPinned" }.IndexOf(e.PropertyName);

            //Return if the property changed event is something we are not interested in
            if (idx < 0) return;

            // Floating formats force their fixed width, 32 bits for Single and 64 for Double;
            // other formats keep the current length.
            if (idx == 0)
            {
                if (this.OutputSignalViewModel.ValueType == DataFormat.Single)
                    this.OutputSignalViewModel.Length = 32;
                if (this.OutputSignalViewModel.ValueType == DataFormat.Double)
                    this.OutputSignalViewModel.Length = 64;
            }

            // Only format and length affect the range, so StartBit and IsPinned changes skip the
            // recalculation.
            if (idx == 0 || idx == 1)
                UpdateMinMaxValues();

            // A start bit changed while its field had focus pins the signal; SetSourceSignals only
            // recalculates start bits of unpinned signals.
            if (idx == 2 && this.OutputSignalViewModel.StartBitChangedWithFocus)
                this.OutputSignalViewModel.IsPinned = true;

            // Every watched change is broadcast as SignalChangedInConverterMessage before it is
            // saved.
            Messenger.Default.Send(SignalChangedInConverterMessage.Create(this));
        }

        private void PinnedChangedExecute(string parameter)
        {
            // The parameter names a PNG in the application's Images folder, so it must match an
            // existing resource name.
            this.PinnedImage = new BitmapImage(new Uri($"pack://application:,,,/Images/{parameter}.png"));
        }

        private void VisualisedBitClickedExecute(long parameter)
        {
            Messenger.Default.Send(VisualisedBitClickedMessage.Create(this, parameter));
        }

        private MessageBoxResult ConfirmSaveCancel()
        {
            // A missing view model counts as clean, so the first load never prompts.
            var isSourceSignalDirty = this.SourceSignalViewModel?.IsDirty() ?? false;
            var isOutputSignalDirty = this.OutputSignalViewModel?.IsDirty() ?? false;

            //no unsaved changes
            if (!isSourceSignalDirty && !isOutputSignalDirty) return MessageBoxResult.None;

            // Callers get Yes, No or Cancel from the dialog; None means no dialog was shown.
            var messageBoxResult = MessageBox.Show(Properties.Resources.SignalInConverterChanged, Properties.Resources.SignalInConverterChangedTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            
            // Saving before returning means callers see a Yes with the save already done and
            // CurrentId already zero.
            if (messageBoxResult == MessageBoxResult.Yes) SaveExecute();

            return messageBoxResult;
        }

        private void MouseUp(MouseButtonEventArgs e)
        {
            //The signal selection can happen on any parent workspace grid; 
            //Only those where the data context is the SignalConverter vm:
            if (e.OriginalSource.GetType() != typeof(Grid)) return;

            var decision = ConfirmSaveCancel();

            // No and None clear the selection with long.MinValue, and CancelExecute reverts any
            // edits and sends the pristine pair. Yes has already saved, and Cancel leaves the
            // signal open.
            if (decision == MessageBoxResult.No || decision == MessageBoxResult.None)
            {
                Messenger.Default.Send(SignalSelectedMessage.Create(this, long.MinValue));
                CancelExecute();
            }

            // Raised on every outcome so the bit view rebinds, even when nothing was cancelled.
            RaisePropertyChanged("BitPositions");

            e.Handled = true;
        }

        private void CancelExecute()
        {
            // A zero id means no signal is open or it was already saved or cancelled, so nothing
            // is sent twice.
            if (this.CurrentId == 0) return;

            // Restore pristine VMs
            if (this.SourceSignalViewModel?.IsDirty() ?? false)
            {
                // Restores from a clone of the pristine copy rather than the copy itself, which is
                // what gets sent below.
                this.SourceSignalViewModel = this.pristineSourceSignalViewModel == null
                    ? ConverterSignalViewModel.Create(this.sourceCanSignal)
                    : pristineSourceSignalViewModel.Clone() as ConverterSignalViewModel;

                // MarkClean after restoring makes the next ConfirmSaveCancel see no unsaved
                // changes.
                this.SourceSignalViewModel?.MarkClean();
            }

            if (this.OutputSignalViewModel?.IsDirty() ?? false)
            {
                //Important to unsubscribe the property changed event because we don't want to have the event attached multiple times
                this.OutputSignalViewModel.PropertyChanged -= OutputSignalViewModel_PropertyChanged;

                this.OutputSignalViewModel = this.pristineOutputSignalViewModel == null
                ? ConverterSignalViewModel.Create(this.sourceCanSignal)
                : pristineOutputSignalViewModel.Clone() as ConverterSignalViewModel;

                if (this.OutputSignalViewModel != null)
                {
                    this.OutputSignalViewModel.MarkClean();
                    this.OutputSignalViewModel.PropertyChanged += OutputSignalViewModel_PropertyChanged;
                }
            }

            //Transmit pristine VMs
            Messenger.Default.Send(SignalConvertedMessage.Create(this,
                pristineSourceSignalViewModel,
                pristineOutputSignalViewModel), this.CurrentId);

            // Resetting the id ends the session, so a repeated Cancel or MouseUp sends nothing.
            CurrentId = 0;
        }

        private void SaveExecute()
        {
            // Marking both clean first means a later ConfirmSaveCancel won't prompt for edits that
            // were just sent.
            this.SourceSignalViewModel?.MarkClean();
            this.OutputSignalViewModel?.MarkClean();

            // Sent with CurrentId as token, so only recipients registered with that token receive
            // the edited pair.
            Messenger.Default.Send(SignalConvertedMessage.Create(this,
                SourceSignalViewModel,
                OutputSignalViewModel), this.CurrentId);

            Messenger.Default.Send(SignalAllocationRequestMessage.Create(this));

            CurrentId = 0;
        }

        private double CalculateMinimum()
        {
            // Worked ranges: Single and Double use their type's full range; Signed with Length 8
            // gives -(2^7 - 0) = -128; Unsigned gives 0; any other format gives -(2^(Length-1) -
            // 1), which is -127 for Length 8.
            if (this.OutputSignalViewModel.ValueType == DataFormat.Single)
                return float.MinValue;
            else if (this.OutputSignalViewModel.ValueType == DataFormat.Double)
                return double.MinValue;
            else if (this.OutputSignalViewModel.ValueType != DataFormat.Unsigned)
                return (Math.Pow(2, this.OutputSignalViewModel.Length - 1) - (this.OutputSignalViewModel.ValueType == DataFormat.Signed ? 0 : 1)) * -1;
            return 0;
        }

        private double CalculateMaximum()
        {
            if (this.OutputSignalViewModel.ValueType == DataFormat.Single)
                return float.MaxValue;
            else if (this.OutputSignalViewModel.ValueType == DataFormat.Double)
                return double.MaxValue;
            // Unsigned uses all Length bits, so Length 8 gives 2^8 - 1 = 255; every other
            // non-float format gives 2^(Length-1) - 1, which is 127 for Length 8.
            return Math.Pow(2, this.OutputSignalViewModel.Length - (this.OutputSignalViewModel.ValueType == DataFormat.Unsigned ? 0 : 1)) - 1;
        }

        private void Validate()
        {
            //multi-allocated
            List<BitWrapper> overlapped = this.BitPositions.Where(p => p.Names.Count > 1).ToList();

            // With no shared bit the text is cleared, so a resolved overlap stops showing.
            if (!overlapped.Any())
            {
                this.ValidationText = string.Empty;
                return;
            }

            List<string> lines = new List<string>();
            StringBuilder sb = new StringBuilder();
            foreach (var pos in overlapped)
            {
                // The first name at a bit is treated as the signal being overlapped, the rest as
                // the overlapping ones.
                var showNames = pos.Names.Skip(1).Select(n => $"\"{n}\"").ToList();
                // Wording follows the count: one other name gives Signal "B" overlaps signal "A",
                // two give Signals "B", "C" overlap signal "A", each behind a bullet.
                string line = $"• Signal{(showNames.Count == 1 ? string.Empty : "s")} {string.Join(", ", showNames)} overlap{(showNames.Count == 1 ? "s" : string.Empty)} signal \"{pos.Names[0]}\"";

                // Several bits shared by the same signals produce identical lines; only the first
                // is kept, in bit order.
                if (!lines.Contains(line)) lines.Add(line);
            }
            lines.ForEach(x => { sb.AppendLine(x); });

            this.ValidationText = sb.ToString();
        }

        private void Handle(PropertyChangeValidationMessage message)
        {
            if (this.loading)
            {
                // Any change made during setup is accepted without checking.
                message.IsValid = true;
                return;
            }
           
            // A change is accepted only if old and new values leave the same remainder modulo
            // Constants.BitsInByte. Both values must convert to UInt32; Convert throws for text
            // that isn't a number and for negative values.
            message.IsValid = (Convert.ToUInt32(message.NewValue) % Constants.BitsInByte) == (Convert.ToUInt32(message.OldValue) % Constants.BitsInByte);
        }

        private CanFdFullSignal sourceCanSignal;
        /// <summary>
        /// Snapshots taken at load; CancelExecute restores and sends them, and ConvertUnits
        /// compares against them.
        /// </summary>
        private ConverterSignalViewModel pristineSourceSignalViewModel;
        private ConverterSignalViewModel pristineOutputSignalViewModel;
        private ConverterSignalViewModel sourceSignalViewModel;
        private ConverterSignalViewModel outputSignalViewModel;
        private RelayCommand cancelCommand;
        private RelayCommand saveCommand;

        private RelayCommand<MouseButtonEventArgs> mouseUpCommand;
        /// <summary>
        /// True while SetSourceSignals or ControlLoaded is running.
        /// </summary>
        private bool loading;
        private ObservableCollection<BitWrapper> bitPositions;
        private RelayCommand<string> pinnedChangedCommand;
        private RelayCommand<long> visualisedBitClickedCommand;
        private BitmapImage pinnedImage;

        private string validationText;
        private bool conversionLimitReached = false;

        /// <summary>
        /// Holds the from/to unit state that the unit setters push in and RefreshContextMenus reads
        /// back.
        /// </summary>
        private readonly UnitConverter unitConverter;
        private ObservableCollection<UnitCategoryAdapter> unitsItems;
        private UnitCategory fromUnitCategory;
        private Units fromUnit;
        private UnitCategory toUnitCategory;
        private Units toUnit;

        /// <summary>
        /// Pending "Save" or "Cancel" for ShowFactorOffsetExplanationExecute; empty when nothing is
        /// pending.
        /// </summary>
        private string state = string.Empty;

        private bool showFactorOffsetExplanation = false;
        private RelayCommand<string> showFactorOffsetExplanationCommand;
        private RelayCommand<SelectionChangedEventArgs> unitsSelectedCommand;
        private RelayCommand<TextChangedEventArgs> convertUnitsCommand;
        private RelayCommand<RoutedEventArgs> controlLoadedCommand;
    }
}
