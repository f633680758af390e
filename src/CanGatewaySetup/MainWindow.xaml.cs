/*
 * Hosts the main ribbon window of the CAN gateway setup tool: routed commands turn into messenger
 * messages, and incoming messages open editor controls as docked tool windows in ControlContainer.
 * Three boolean dependency properties decide which commands can run. Opening an editor clears
 * IsAddEnabled, and only a HideSignalEditorMessage sets it again, while custom-signal selection
 * drives Edit and Remove. Before conversions and card drops, the window saves the horizontal
 * offset of the scroll viewer bound to the main view model, then restores it after a short delay.
 * Dropping an output-signal card on another message checks its bit capacity, then re-sorts and
 * reallocates the signals after a delay.
 */
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Controls.Primitives;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Media;
using CanGatewaySetup.Classes;
using CanGatewaySetup.Controls;
using CanGatewaySetup.Enums;
using CanGatewaySetup.Messages;
using CanGatewaySetup.Properties;
using CanGatewaySetup.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;

namespace CanGatewaySetup
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to true and gates both the Add and the Vehicle CAN commands; any editor that
        /// opens clears it, and only the HideSignalEditorMessage handler sets it back.
        /// </summary>
        internal static readonly DependencyProperty IsAddEnabledProperty = DependencyProperty.Register("IsAddEnabled", typeof(bool),
            typeof(MainWindow), new PropertyMetadata(true));

        /// <summary>
        /// Starts false; it becomes true only when a CustomSignalSelectedMessage reports a custom
        /// selection.
        /// </summary>
        internal static readonly DependencyProperty IsEditEnabledProperty = DependencyProperty.Register("IsEditEnabled", typeof(bool),
            typeof(MainWindow), new PropertyMetadata(false));

        internal static readonly DependencyProperty IsRemoveEnabledProperty = DependencyProperty.Register("IsRemoveEnabled", typeof(bool),
            typeof(MainWindow), new PropertyMetadata(false));

        public static readonly RoutedCommand AddSignalCommand = new RoutedCommand();
        public static readonly RoutedCommand EditSignalCommand = new RoutedCommand();
        public static readonly RoutedCommand RemoveSignalCommand = new RoutedCommand();
        public static readonly RoutedCommand VehicleCanCommand = new RoutedCommand();
        public static readonly RoutedCommand LoadConfigurationCommand = new RoutedCommand();
        public static readonly RoutedCommand SaveConfigurationCommand = new RoutedCommand();

        private CanFdFullSignal customSignal;
        /// <summary>
        /// NaN is the "nothing saved" marker: RestoreHorizontalScrollPosition does nothing while
        /// the value is NaN.
        /// </summary>
        private double HorizontalScrollPosition { get; set; } = Double.NaN;
        /// <summary>
        /// Created on first use and then reused for every conversion, which is why
        /// DisplayToolWindow detaches a control from its previous Grid parent.
        /// </summary>
        private SignalConverter signalConverter;

        /// <summary>
        /// Each Handle overload is picked by message type. Messages this window sends itself, such
        /// as EditSignalMessage from the Add command, come back through these registrations.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Messenger.Default.Register<EditSignalMessage>(this, Handle);
            Messenger.Default.Register<HideSignalEditorMessage>(this, Handle);
            Messenger.Default.Register<CustomSignalSelectedMessage>(this, Handle);
            Messenger.Default.Register<ShowVehicleCanMessage>(this, Handle);
            Messenger.Default.Register<ConvertSignalMessage>(this, Handle);
            Messenger.Default.Register<GetScrollViewerPositionMessage>(this, Handle);
            Messenger.Default.Register<SetScrollViewerPositionMessage>(this, Handle);
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Starts the update check once the window has loaded.
            IocProvider.Instance.MainViewModel.CheckForUpdatesCommand.Execute(null);
        }

        private void OnMessageNameChanged(object sender, TextChangedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as OutputMessageViewModel)?.ValidateMessageNameCommand.Execute(e);
        }

        private void OnMessageIdentifierChanged(object sender, TextChangedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as OutputMessageViewModel)?.ValidateIdentifierCommand.Execute(null);
        }

        private void ExecutedLoadConfigurationCommand(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                CheckFileExists = true,
                DefaultExt = "*.cgsc",
                Filter = $"{Properties.Resources.CanGatewaySetupConfigurationFiles} (*.cgsc)|*.cgsc",
                FilterIndex = 0,
                Multiselect = false
            };

            bool? result = dialog.ShowDialog(this);

            // ShowDialog returns a nullable bool, and only an explicit true (OK) sends the load
            // message; cancelling or closing sends nothing.
            if (result == true)
            {
                Messenger.Default.Send(LoadAppConfigMessage.Create(dialog.FileName));
            }
        }

        private void ExecutedSaveConfigurationCommand(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                DefaultExt = "*.cgsc",
                Filter = $"{Properties.Resources.CanGatewaySetupConfigurationFiles} (*.cgsc)|*.cgsc",
                FilterIndex = 0,
                OverwritePrompt = true
            };

            bool? result = dialog.ShowDialog(this);

            if (result == true)
            {
                // A replacement prompt for an existing file is shown by the dialog before this
                // message is sent.
                Messenger.Default.Send(SaveAppConfigMessage.Create(dialog.FileName));
            }
        }

        /// <summary>
        /// Sends a null signal, which Handle(EditSignalMessage) reads as "create a new one".
        /// Clearing IsAddEnabled first also disables Vehicle CAN, since both commands read it.
        /// </summary>
        private void ExecutedAddSignalCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsAddEnabled = false;
            Messenger.Default.Send(EditSignalMessage.Create(this, null));
        }

        private void CanExecuteAddSignalCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsAddEnabled;
        }

        private void ExecutedEditSignalCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // With nothing selected the flags are left untouched, so the command stays enabled.
            if (CustomSignal == null)
            {
                return;
            }

            IsAddEnabled = false;
            IsEditEnabled = false;
            IsRemoveEnabled = false;
            Messenger.Default.Send(EditSignalMessage.Create(this, CustomSignal));
        }

        private void CanExecuteEditSignalCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsEditEnabled;
        }

        /// <summary>
        /// Only Remove is disabled here; Edit keeps its state until the next selection message.
        /// </summary>
        private void ExecutedRemoveSignalCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsRemoveEnabled = false;
            Messenger.Default.Send(RemoveSignalMessage.Create(this, CustomSignal));
        }

        private void CanExecuteRemoveSignalCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsRemoveEnabled;
        }

        private void ExecutedVehicleCanCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsAddEnabled = false;
            Messenger.Default.Send(ShowVehicleCanMessage.Create(this));
        }

        private void CanExecuteVehicleCanCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsAddEnabled;
        }

        /// <summary>
        /// These wrappers are read by the CanExecute handlers above, so changing a flag takes
        /// effect the next time WPF requeries the commands.
        /// </summary>
        private bool IsAddEnabled
        {
            get { return (bool)GetValue(IsAddEnabledProperty); }
            set { SetValue(IsAddEnabledProperty, value); }
        }

        private bool IsEditEnabled
        {
            get { return (bool)GetValue(IsEditEnabledProperty); }
            set { SetValue(IsEditEnabledProperty, value); }
        }

        private bool IsRemoveEnabled
        {
            get { return (bool)GetValue(IsRemoveEnabledProperty); }
            set { SetValue(IsRemoveEnabledProperty, value); }
        }

        private CanFdFullSignal CustomSignal
        {
            get
            {
                return customSignal;
            }
            set
            {
                // Skips the assignment and the notification when the same value is set again.
                if (value == customSignal)
                {
                    return;
                }

                customSignal = value;
                OnPropertyChanged();
            }
        }

        private void Handle(CustomSignalSelectedMessage message)
        {
            // Edit and Remove are enabled together, and only for custom signals.
            IsEditEnabled = message.CustomSelected;
            IsRemoveEnabled = message.CustomSelected;
            CustomSignal = message.Signal;
        }

        private void Handle(EditSignalMessage message)
        {
            CanFdFullSignal signal = message.Signal;

            // A null signal means "add": a default signal gets its name and group from resources,
            // with trailing underscores trimmed (for example "Name__" becomes "Name"), and a zero
            // range.
            if (signal == null)
            {
                signal = new CanFdFullSignal
                {
                    Name = Properties.Resources.New_Signal_Name.TrimEnd('_'),
                    Group = Properties.Resources.Next_Message_Name.TrimEnd('_'),
                    Minimum = 0,
                    Maximum = 0
                };
            }

            CanSignalEditorControl control = new CanSignalEditorControl { OriginalSignal = signal };
            // The header tests the message's own Signal rather than the local variable, so it
            // still reads Add after the default signal replaces null. The editor goes to slot 1 of
            // ControlContainer.
            DisplayToolWindow(control, Constants.SignalEditorKey, message.Signal == null ? Properties.Resources.AddSignal : Properties.Resources.EditSignal, 1);
        }

        private void Handle(HideSignalEditorMessage message)
        {
            // Removes every tagged tool window, including the converter and vehicle selector, not
            // just the signal editor.
            RemoveEditors();
            IsAddEnabled = true;
        }

        private void Handle(ShowVehicleCanMessage message)
        {
            // The filter is set before the control is created, so the new selection control starts
            // with only matching signals visible.
            IocProvider.Instance.VehicleViewModel.StartsWithFilter = Constants.WheelSpeed;
            IocProvider.Instance.VehicleViewModel.HideNonMatchingSignals = true;
            VehicleCanSelectionControl control = new VehicleCanSelectionControl();
            DisplayToolWindow(control, Constants.VehicleEditorKey, Properties.Resources.VehicleDatabaseGroupLabel, 1);
        }

        private void Handle(ConvertSignalMessage message)
        {
            // Saves the scroll offset before any early return, so a later restore still has a
            // value.
            SaveHorizontalScrollPosition();
            MainWindowViewModel mainWindowViewModel = IocProvider.Instance.MainViewModel;

            // In the WheelSpeeds workflow, a request with neither view model set is a new
            // conversion, and it is ignored once the count reaches the maximum.
            if (mainWindowViewModel.ConversionCount >= Constants.MaximumSignalConversions && 
                mainWindowViewModel.Workflow == WorkflowConfiguration.WheelSpeeds && 
                message.SourceSignalViewModel == null && 
                message.OutputSignalViewModel == null)
            {
                return;
            }

            // The limit flag is raised only for unmodified requests: with ConversionCount at the
            // maximum, IsModified false gives true and IsModified true gives false.
            bool conversionLimitReached = mainWindowViewModel.ConversionCount >= Constants.MaximumSignalConversions && !message.IsModified;
            IocProvider.Instance.ConverterViewModel.SetSourceSignals(message.Signal, message.SourceSignalViewModel, message.OutputSignalViewModel, message.Id,
                message.BitPositions, conversionLimitReached, message.IsPadded);

            if (signalConverter == null)
            {
                signalConverter = new SignalConverter();
            }

            // The converter goes to slot 3 of ControlContainer, or is appended if fewer children
            // exist.
            DisplayToolWindow(signalConverter, Constants.SignalConverterKey, Properties.Resources.ConvertSignal, 3);
        }

        private void Handle(SetScrollViewerPositionMessage message)
        {
            RestoreHorizontalScrollPosition();
        }

        private void Handle(GetScrollViewerPositionMessage message)
        {
            SaveHorizontalScrollPosition();
        }

        private void SaveHorizontalScrollPosition()
        {
            // Resetting to NaN first means a failed lookup leaves no stale offset for a later
            // restore.
            HorizontalScrollPosition = Double.NaN;
            // Finds the first descendant ScrollViewer whose DataContext is the main view model;
            // only its horizontal offset is kept.
            var outputsScrollerViewer = VisualTreeHelperExtended.GetAllDescendants<ScrollViewer>(this)
                .FirstOrDefault(x => x.DataContext == IocProvider.Instance.MainViewModel);
            if (outputsScrollerViewer == null)
            {
                return;
            }

            HorizontalScrollPosition = outputsScrollerViewer.ContentHorizontalOffset;
        }

        private void RestoreHorizontalScrollPosition()
        {
            if (Double.IsNaN(HorizontalScrollPosition))
            {
                return;
            }

            // A single 100 ms timer whose Elapsed handler runs off the UI thread, so the scroll is
            // marshalled to the dispatcher.
            var timer = new System.Timers.Timer(100) { AutoReset = false };
            timer.Elapsed += (object o, ElapsedEventArgs e) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The viewer is looked up again because the visual tree may have been rebuilt
                    // since the offset was saved.
                    var outputsScrollerViewer = VisualTreeHelperExtended.GetAllDescendants<ScrollViewer>(this)
                    .FirstOrDefault(x => x.DataContext == IocProvider.Instance.MainViewModel);
                    outputsScrollerViewer?.ScrollToHorizontalOffset(HorizontalScrollPosition);
                }));
            };

            timer.Start();
        }

        private void OnCardDragOver(object sender, ActiproSoftware.Windows.Controls.Views.TaskCardEventArgs e)
        {
            if (e.TargetColumn.DataContext is OutputMessageViewModel targetMessage == false)
            {
                return;
            }

            if (e.SourceColumn.DataContext is OutputMessageViewModel sourceMessage == false)
            {
                return;
            }

            if (e.Card.DataContext is OutputSignalViewModel signal == false)
            {
                return;
            }

            // The bit limit depends on whether the outbound bus is in CAN FD mode.
            int maxMessageSize = IocProvider.Instance.OutboundBusViewModel.CanFdMode == true ? Constants.MaximumFdMessageLength : Constants.MaximumStdMessageLength;

            // Shows the No cursor only when the card moves to a different message that would
            // overflow. For example, 56 consumed bits plus a 16-bit signal against a 64-bit limit
            // gives 72 > 64. Reordering within one message is always allowed.
            Mouse.OverrideCursor = (targetMessage.ConsumedBits + signal.SourceSignal.Length) > maxMessageSize && sourceMessage != targetMessage ? Cursors.No : null;
        }

        private void OnCardDropped(object sender, ActiproSoftware.Windows.Controls.Views.TaskCardEventArgs e)
        {
            // The No cursor set during drag-over is the signal to reject the drop, and the cursor
            // is cleared before the drop is cancelled.
            if (Mouse.OverrideCursor == Cursors.No)
            {
                e.Cancel = true;
                Mouse.OverrideCursor = null;
                return;
            }

            Mouse.OverrideCursor = null;
            SaveHorizontalScrollPosition();

            if (e.TargetColumn.DataContext is OutputMessageViewModel targetMessage == false)
            {
                return;
            }

            if (e.Card.DataContext is OutputSignalViewModel signal == false)
            {
                return;
            }

            if (e.SourceColumn.DataContext is OutputMessageViewModel sourceMessage == false)
            {
                return;
            }

            signal.TargetMessageId = targetMessage.SourceMessageId;
            // Messages are compared by Identifier rather than by reference to tell a reorder from
            // a move.
            bool sameMessage = targetMessage.Identifier == sourceMessage.Identifier;
            // Checks whether any other signal in the target already has an explicit order. If none
            // does, the dropped signal is reset to NotSorted as well, keeping the message
            // unsorted.
            bool alreadySorted = targetMessage.Signals.Except(Enumerable.Repeat(signal, 1)).Any(s => s.SortOrder != Constants.NotSorted);
            if (!alreadySorted)
            {
                signal.SortOrder = Constants.NotSorted;
            }
            // A moved signal and its converted counterpart lose their pinned state.
            signal.IsPinned = false;
            if (signal.OutputConvertedSignal != null)
            {
                signal.OutputConvertedSignal.IsPinned = false;
            }
            // After 500 ms the update runs on the synchronization context captured here, so it
            // touches the view models on the UI thread after this handler has returned.
            Task.Delay(500).ContinueWith(t => UpdateSignalPositions(), TaskScheduler.FromCurrentSynchronizationContext());

            void UpdateSignalPositions()
            {
                // For a reorder, or a target that was already sorted, each signal's SortOrder
                // becomes its current index in the collection.
                if (sameMessage || alreadySorted)
                {
                    for (int i = 0; i < targetMessage.Signals.Count; i++)
                    {
                        targetMessage.Signals[i].SortOrder = i;
                    }
                }

                Application.Current.Dispatcher.Invoke(UpdateSignalsSourceGrid);
            }

            void UpdateSignalsSourceGrid()
            {
                // Reallocates signals, then re-selects the dropped signal in both grids through
                // the two messages below.
                IocProvider.Instance.MainViewModel.AllocateSignalsToMessages();
                Messenger.Default.Send(SignalSelectedMessage.Create(this, signal.Id));
                Messenger.Default.Send(SelectionRequestMessage.Create(this, signal.SourceSignal));

                // Encrypted signals stop here, with no converter refresh, no re-sort and no scroll
                // restore.
                if (signal.SourceSignal.IsEncrypted)
                {
                    return;
                }

                // The converter is refreshed with the new bit positions only if it is already
                // open.
                if (GetActiveEditors().Any(x => String.Equals(x, Constants.SignalConverterKey)))
                {
                    Messenger.Default.Send(ConvertSignalMessage.Create(signal, targetMessage.SignalPositions));
                }

                // In a reorder every key is Int32.MaxValue, so the list keeps the collection's
                // order. Otherwise signals are ordered by converted start bit, and those without
                // one go last; OrderBy is stable, so ties keep collection order. For example,
                // start bits 8, none and 0 give SortOrders 1, 2 and 0.
                List<(uint sortOrder, long id)> sorted = sameMessage
                    ? (from s in targetMessage.Signals select ((uint sortOrder, long id))(Int32.MaxValue, s.Id)).ToList()
                    : (from s in targetMessage.Signals
                       let startBit = s.OutputConvertedSignal?.StartBit ?? Int32.MaxValue
                       select ((uint sortOrder, long id))(startBit, s.Id)
                      ).OrderBy(s => s.sortOrder).ToList();

                foreach (OutputSignalViewModel outputSignalViewModel in targetMessage.Signals)
                {
                    // Each signal's SortOrder becomes its index in the sorted list.
                    outputSignalViewModel.SortOrder = sorted.FindIndex(i => i.id == outputSignalViewModel.Id);
                }

                // A new collection is assigned so the bound view picks up the new order; the
                // scroll offset is restored afterwards.
                targetMessage.Signals = new ObservableCollection<OutputSignalViewModel>(targetMessage.Signals.OrderBy(s => s.SortOrder).ToList());
                RestoreHorizontalScrollPosition();
            }
        }

        private void DisplayToolWindow(UserControl userControl, string key, string headerText, int position)
        {
            // Clears existing editors first, so at most one tagged editor is shown at a time.
            RemoveEditors();

            TextBlock header = new TextBlock { Text = headerText, Style = TryFindResource("IoTextBlockStyle") as Style };
            // The key stored in Tag is how RemoveEditors and GetActiveEditors recognise editor
            // windows; untagged tool windows are left alone.
            Grid container = new Grid
            {
                Tag = key,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                }
            };

            // A reused control such as the converter is still a child of its old Grid and must be
            // detached before it can be added again.
            if (userControl.Parent is Grid grid)
            {
                grid.Children.Remove(userControl);
            }

            if (!container.Children.Contains(header))
            {
                container.Children.Add(header);
            }
            if (!container.Children.Contains(userControl))
            {
                container.Children.Add(userControl);
            }

            Grid.SetRow(header, 0);
            Grid.SetRow(userControl, 1);

            // The minimum is at least 270 by 400, so a control with MinWidth 300 and MinHeight 0
            // gets 300 by 400. The docked size is at least 280 by 400.
            Size minSize = new Size(Math.Max(userControl.MinWidth, 270), Math.Max(userControl.MinHeight, 400));
            Size maxSize = new Size(Math.Max(userControl.MaxWidth, 280), Math.Max(userControl.MaxHeight, 400));

            ToolWindow toolWindow = new ToolWindow(true) { Content = container, HasOptionsButton = false, HasTitleBar = false, ContainerMinSize = minSize, ContainerDockedSize = maxSize };

            ToolWindowContainer cont = new ToolWindowContainer();
            cont.Windows.Add(toolWindow);

            // The position is a child index: with one child and position 3 the container is
            // appended, and with four children it is inserted at index 3.
            if (ControlContainer.Children.Count < position)
            {
                ControlContainer.Children.Add(cont);
            }
            else
            {
                ControlContainer.Children.Insert(position, cont);
            }
        }

        private void RemoveEditors()
        {
            // ToList snapshots the matching containers before any removal, so the Children
            // collection is not changed while it is being enumerated.
            ControlContainer.Children.OfType<ToolWindowContainer>()
                .Where(c => c.Windows.OfType<ToolWindow>()
                .Any(t => !String.IsNullOrEmpty((string)(t.Content as Grid)?.Tag)))
                .ToList()
                .ForEach(x => ControlContainer.Children.Remove(x));
        }

        /// <summary>
        /// Returns the Tag keys of all open tagged tool windows; the drop handler uses it to see
        /// whether the converter is showing.
        /// </summary>
        private List<string> GetActiveEditors()
        {
            List<string> editors = new List<string>();
            foreach (ToolWindowContainer container in ControlContainer.Children.OfType<ToolWindowContainer>())
            {
                editors.AddRange(container.Windows.Select(toolWindow => (string)(toolWindow.Content as Grid)?.Tag).Where(key => !string.IsNullOrEmpty(key)));
            }

            return editors;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            object titleBarPanel = Template.FindName("titleBarPanel", this);

            // Without the template's title bar panel the ribbon margin is left unchanged.
            if (!(titleBarPanel is WindowChromeTitleBarPanel windowChromeTitleBarPanel))
            {
                return;
            }

            // Deferred through the dispatcher so the panel's ActualHeight reflects layout; the
            // negative top margin then pulls the Ribbon up by that height.
            Dispatcher?.BeginInvoke(
            new Action(() =>
            {
                Ribbon.Margin = new Thickness(0, -windowChromeTitleBarPanel.ActualHeight, 0, 0);
            }),
            DispatcherPriority.Normal);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name, so the CustomSignal setter raises a change
        /// for "CustomSignal".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
