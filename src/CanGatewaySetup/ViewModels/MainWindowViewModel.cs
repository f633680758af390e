/*
 * Drives the main window of a CAN gateway setup tool: DBC files and vehicle picks are loaded into
 * an explorer tree, chosen signals become OutputSignalViewModel entries in BackingCollection, and
 * AllocateSignalsToMessages packs those entries into the OutputMessages cards. Nearly all user
 * actions arrive as Messenger messages routed to the Handle overloads. Each overload changes
 * BackingCollection or the tree and then reallocates, so BackingCollection is the state the cards
 * are rebuilt from. The WheelSpeeds workflow uses fixed per-wheel messages with one signal each,
 * while the other workflows pack signals into messages with SignalArranger. Generating output
 * writes an INI file, optionally a DBC file, copies the INI to a detected gateway drive, and saves
 * the configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using CanGatewaySetup.Classes;
using CanGatewaySetup.Controls.Explorer;
using CanGatewaySetup.Enums;
using CanGatewaySetup.Messages;
using CanGatewaySetup.Properties;
using ActiproSoftware.Windows.Extensions;
using Microsoft.Win32;
using Newtonsoft.Json.Converters;
using Melmevo.DataSource.CanFd.Interfaces;
using Melmevo.FileRoutines.Can_Fd_Files;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core.MindTouch;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VehicleCanDatabaseControls.Messages;

namespace CanGatewaySetup.ViewModels
{
    /// <summary>
    /// Only members marked JsonProperty are serialized: the backing list, Id, Workflow,
    /// OutputMessages and SignalsCollection. MvvmLight's Messenger.Default.Send calls every
    /// matching handler synchronously, including this instance's handlers when it sends a message
    /// to itself, so many handlers below run nested inside one another.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class MainWindowViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Help content id passed to the MindTouch launcher by ReleaseNotesExecute, separate from
        /// the per-workflow ids in contentIds.
        /// </summary>
        private const string ReleaseNotesContentId = "CGWUpdates";

        #endregion

        #region Fields

        /// <summary>
        /// Flat list of every chosen output signal, whichever card it ends up on.
        /// AllocateSignalsToMessages clears each card's Signals and refills them from this list, so
        /// any change here only shows on the cards after a reallocation.
        /// </summary>
        [JsonProperty]
        public List<OutputSignalViewModel> BackingCollection { get; set; } = new List<OutputSignalViewModel>();
        private ObservableCollection<OutputMessageViewModel> outputMessages;
        private RelayCommand generateOutputCommand;
        private RelayCommand loadInboundFileCommand;
        private RelayCommand<string> checkForUpdatesCommand;
        private RelayCommand toggleCheckForUpdatesAutomaticallyCommand;
        private RelayCommand<string> setWorkflowCommand;
        private RelayCommand displayHelpCommand;
        private RelayCommand releaseNotesCommand;
        private RelayCommand<MouseButtonEventArgs> previewMouseButtonDownCommand;
        private RelayCommand<MouseButtonEventArgs> previewMouseButtonUpCommand;
        private RelayCommand<MouseEventArgs> previewMouseMoveCommand;
        private RelayCommand createNewMessageCommand;
        /// <summary>
        /// Created lazily by ValidationWriter and used only for its C identifier check when
        /// validating message names.
        /// </summary>
        private CanFdDbcFileWriter validationWriter;
        private TreeNodeModel signalsCollection;
        private bool checkingForUpdates;
        private WorkflowConfiguration workflow;
        /// <summary>
        /// Once set, the over-length warning in Handle(CanSignalSelectedMessage) is not shown again
        /// for this instance, though signals are still truncated.
        /// </summary>
        private bool signalTooLongWarningShown;
        /// <summary>
        /// Once set, the wheel-in-use warning in AssignKnownWheelSignal is not shown again, but
        /// conflicting assignments are still refused.
        /// </summary>
        private bool wheelInUseWarningShown;
        /// <summary>
        /// Help content ids looked up by the numeric value of the current workflow in
        /// DisplayHelpExecute.
        /// </summary>
        private readonly string[] contentIds;
        private string explorerEmptyContentMessage;
        private int signalCount;
        private int conversionCount;
        private string signalsUsedCount = string.Empty;
        private string conversionsUsedCount = string.Empty;
        private string signalErrors = string.Empty;
        /// <summary>
        /// Mouse position recorded on button down, compared with later moves to decide whether a
        /// press on a signal card became a drag.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Set by the move handler once the pointer travels past the system drag threshold, and
        /// cleared by the next button release.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Card view model under the last button press, cleared when a drag starts so that the
        /// release is not treated as a click.
        /// </summary>
        private OutputSignalViewModel clickedSignal;
        private long id;

        #endregion

        #region Constructors

        /// <summary>
        /// Id comes from the clock's tick count, so each new instance gets a time-based value,
        /// which is then serialized with the rest of the state.
        /// </summary>
        public MainWindowViewModel()
        {
            Id = DateTime.Now.Ticks;
            // Each registration routes one message type to the Handle overload for that type,
            // chosen by the generic argument.
            Messenger.Default.Register<CanSignalSelectedMessage>(this, Handle);
            Messenger.Default.Register<CanSignalUnselectedMessage>(this, Handle);
            Messenger.Default.Register<RemoveOutputMessage>(this, Handle);
            Messenger.Default.Register<OutputMessages>(this, Handle);
            Messenger.Default.Register<UnloadFileMessage>(this, Handle);
            Messenger.Default.Register<HideSignalEditorMessage>(this, Handle);
            Messenger.Default.Register<RemoveSignalMessage>(this, Handle);
            Messenger.Default.Register<VehiclePickerMessage>(this, Handle);
            Messenger.Default.Register<OutputMessageValidationMessage>(this, Handle);
            Messenger.Default.Register<SignalAllocationRequestMessage>(this, Handle);
            Messenger.Default.Register<CanModeChangedMessage>(this, Handle);
            Messenger.Default.Register<SignalChangedInConverterMessage>(this, Handle);
            Messenger.Default.Register<VisualisedBitClickedMessage>(this, Handle);

            // DisplayHelpExecute casts the workflow to int to index this array, so the order of
            // the entries must follow the numeric values of WorkflowConfiguration.
            contentIds = new[] { "Unset", "CGWCon", "CGWPass", "CGWWheel" };
        }

        /// <summary>
        /// Removes the same thirteen registrations made in the constructor, pairing each message
        /// type with its Handle overload.
        /// </summary>
        ~MainWindowViewModel()
        {
            Messenger.Default.Unregister<CanSignalSelectedMessage>(this, Handle);
            Messenger.Default.Unregister<CanSignalUnselectedMessage>(this, Handle);
            Messenger.Default.Unregister<RemoveOutputMessage>(this, Handle);
            Messenger.Default.Unregister<OutputMessages>(this, Handle);
            Messenger.Default.Unregister<UnloadFileMessage>(this, Handle);
            Messenger.Default.Unregister<HideSignalEditorMessage>(this, Handle);
            Messenger.Default.Unregister<RemoveSignalMessage>(this, Handle);
            Messenger.Default.Unregister<VehiclePickerMessage>(this, Handle);
            Messenger.Default.Unregister<OutputMessageValidationMessage>(this, Handle);
            Messenger.Default.Unregister<SignalAllocationRequestMessage>(this, Handle);
            Messenger.Default.Unregister<CanModeChangedMessage>(this, Handle);
            Messenger.Default.Unregister<SignalChangedInConverterMessage>(this, Handle);
            Messenger.Default.Unregister<VisualisedBitClickedMessage>(this, Handle);
        }

        #endregion

        #region Properties

        [JsonProperty]
        public long Id
        {
            get { return id; }
            set { Set(() => Id, ref id, value); }
        }

        /// <summary>
        /// The workflow chooser is visible only while no workflow has been picked.
        /// </summary>
        public Visibility ChooserStartupState => Workflow == WorkflowConfiguration.Unset ? Visibility.Visible : Visibility.Collapsed;

        public bool CanSwitchWorkflows => false;

        public string ExplorerEmptyContentMessage
        {
            get => explorerEmptyContentMessage;
            set => Set(() => ExplorerEmptyContentMessage, ref explorerEmptyContentMessage, value);
        }

        /// <summary>
        /// True when at least one output message exists, or when the workflow is neither
        /// WheelSpeeds nor Unset. For example, WheelSpeeds with no cards gives false, and
        /// Passthrough with no cards gives true.
        /// </summary>
        public bool IsSaveEnabled => HasOutputMessages || (Workflow != WorkflowConfiguration.WheelSpeeds && Workflow != WorkflowConfiguration.Unset);

        /// <summary>
        /// The setter calls UpdateWorkflowConfiguration and raises IsSaveEnabled on every
        /// assignment, even when the value is unchanged, so assigning the same workflow again still
        /// broadcasts SetWorkflowMessage.
        /// </summary>
        [JsonProperty]
        public WorkflowConfiguration Workflow
        {
            get => workflow;
            set
            {
                Set(() => Workflow, ref workflow, value);
                UpdateWorkflowConfiguration();
                RaisePropertyChanged(() => IsSaveEnabled);
            }
        }

        /// <summary>
        /// The setter raises CanExecuteChanged so the CheckForUpdatesCommand predicate is
        /// re-evaluated, which disables the command while a check runs.
        /// </summary>
        private bool CheckingForUpdates
        {
            get => checkingForUpdates;
            set
            {
                Set(() => CheckingForUpdates, ref checkingForUpdates, value);
                CheckForUpdatesCommand?.RaiseCanExecuteChanged();
            }
        }

        public string ApplicationTitle
        {
            get
            {
                var entryAssembly = Assembly.GetEntryAssembly();

                if (entryAssembly == null)
                {
                    return Resources.ApplicationTitle;
                }

                var version = FileVersionInfo.GetVersionInfo(entryAssembly.Location);
                var beta = isBeta ? $" ({Resources.Beta})" : string.Empty;
                return $"{Resources.ApplicationTitle} {version.FileMajorPart}.{version.FileMinorPart}.{version.FileBuildPart}{beta}";
            }
        }

        /// <summary>
        /// Created empty on first read, so callers never see null. The setter raises
        /// HasOutputMessages and IsSaveEnabled because both are computed from this collection.
        /// </summary>
        [JsonProperty]
        public ObservableCollection<OutputMessageViewModel> OutputMessages
        {
            get => outputMessages ?? (outputMessages = new ObservableCollection<OutputMessageViewModel>());

            set
            {
                Set(ref outputMessages, value);
                RaisePropertyChanged(() => HasOutputMessages);
                RaisePropertyChanged(() => IsSaveEnabled);
            }
        }

        /// <summary>
        /// Root node of the explorer tree, created on first read. Its children are file models:
        /// loaded DBC files, the "Custom" file and the vehicle file, each holding message models
        /// that hold signal models.
        /// </summary>
        [JsonProperty]
        public TreeNodeModel SignalsCollection
        {
            get => signalsCollection ?? (signalsCollection = new TreeNodeModel { Name = "root" });
            set => Set(() => SignalsCollection, ref signalsCollection, value);
        }
        /// <summary>
        /// Computed on each read with no notification of its own, so code that changes
        /// OutputMessages raises HasOutputMessages itself, as the allocation and new-message
        /// methods do.
        /// </summary>
        public bool HasOutputMessages => OutputMessages.Any();
        public bool IsVehicleDbEnabled => true;
        public int ConversionCount
        {
            get => conversionCount;
            set => Set(() => ConversionCount, ref conversionCount, value);
        }
        public int SignalCount
        {
            get => signalCount;
            set => Set(() => SignalCount, ref signalCount, value);
        }
        public string SignalsUsedCount
        {
            get => signalsUsedCount;
            set => Set(() => SignalsUsedCount, ref signalsUsedCount, value);
        }
        public string ConversionsUsedCount
        {
            get => conversionsUsedCount;
            set => Set(() => ConversionsUsedCount, ref conversionsUsedCount, value);
        }
        public string SignalErrors
        {
            get => signalErrors;
            set => Set(() => SignalErrors, ref signalErrors, value);
        }

        private bool isBeta = true;

        /// <summary>
        /// Built on first use with a null argument, and only its IsValidCIdentifier check is used.
        /// </summary>
        private CanFdDbcFileWriter ValidationWriter => validationWriter ?? (validationWriter = new CanFdDbcFileWriter(null));

        #endregion

        #region Commands

        /// <summary>
        /// Flips the persisted auto-update setting and saves it at once.
        /// </summary>
        public RelayCommand ToggleCheckForUpdatesAutomaticallyCommand => toggleCheckForUpdatesAutomaticallyCommand ?? (toggleCheckForUpdatesAutomaticallyCommand = new RelayCommand(ToggleCheckForUpdatesAutomaticallyExecute));

        /// <summary>
        /// The predicate returns false while CheckingForUpdates is set, so a second check cannot
        /// start during one.
        /// </summary>
        public RelayCommand<string> CheckForUpdatesCommand => checkForUpdatesCommand ?? (checkForUpdatesCommand = new RelayCommand<string>(CheckForUpdatesExecute, _ => !CheckingForUpdates));

        public RelayCommand GenerateOutputCommand => generateOutputCommand ?? (generateOutputCommand = new RelayCommand(GenerateOutputExecute));
        public RelayCommand CreateNewMessageCommand => createNewMessageCommand ?? (createNewMessageCommand = new RelayCommand(CreateNewMessageExecute));
        public RelayCommand LoadInboundFileCommand => loadInboundFileCommand ?? (loadInboundFileCommand = new RelayCommand(LoadInboundFileExecute));
        public RelayCommand<string> SetWorkflowCommand => setWorkflowCommand ?? (setWorkflowCommand = new RelayCommand<string>(SetWorkflowExecute));
        public RelayCommand DisplayHelpCommand => displayHelpCommand ?? (displayHelpCommand = new RelayCommand(DisplayHelpExecute));

        public RelayCommand ReleaseNotesCommand => releaseNotesCommand ?? (releaseNotesCommand = new RelayCommand(ReleaseNotesExecute));

        public RelayCommand<MouseButtonEventArgs> PreviewMouseButtonDownCommand =>
            previewMouseButtonDownCommand ?? (previewMouseButtonDownCommand = new RelayCommand<MouseButtonEventArgs>(PreviewMouseButtonDownExecute));

        public RelayCommand<MouseButtonEventArgs> PreviewMouseButtonUpCommand =>
            previewMouseButtonUpCommand ?? (previewMouseButtonUpCommand = new RelayCommand<MouseButtonEventArgs>(PreviewMouseButtonUpExecute));

        public RelayCommand<MouseEventArgs> PreviewMouseMoveCommand => previewMouseMoveCommand ?? (previewMouseMoveCommand = new RelayCommand<MouseEventArgs>(PreviewMouseMoveExecute));

        #endregion

        /// <summary>
        /// Clears only the backing list. Cards keep their current Signals until
        /// AllocateSignalsToMessages rebuilds them.
        /// </summary>
        public void ResetBackingCollection()
        {
            BackingCollection.Clear();
        }

        /// <summary>
        /// Clears IsSelected and calls RegisterMessages on every signal in both the backing list
        /// and each output message's Signals. Signals held in both places are processed twice.
        /// </summary>
        public void JsonUnselectCollections()
        {
            BackingCollection.ForEach(x =>
            {
                x.IsSelected = false;
                x.RegisterMessages();
            });
            foreach (var outputMessage in OutputMessages)
            {
                foreach (var outputSignal in outputMessage.Signals)
                {
                    outputSignal.IsSelected = false;
                    outputSignal.RegisterMessages();
                }
            }
        }

        /// <summary>
        /// Raises change notifications for the serialized members and the chooser visibility, so
        /// bindings pick up values that were replaced wholesale.
        /// </summary>
        public void JsonRefresh()
        {
            RaisePropertyChanged(() => ChooserStartupState);
            RaisePropertyChanged(() => Workflow);
            RaisePropertyChanged(() => SignalsCollection);
            RaisePropertyChanged(() => BackingCollection);
            RaisePropertyChanged(() => OutputMessages);
            RaisePropertyChanged(() => SignalCount);
        }

        /// <summary>
        /// Parses the parameter case-insensitively, so "wheelspeeds" selects WheelSpeeds. An
        /// unparsable value changes nothing. Workflow is assigned before the clearing, so
        /// SetWorkflowMessage goes out first. The explorer, the output cards and the backing list
        /// are then all emptied, which means switching workflow discards the current work.
        /// </summary>
        private void SetWorkflowExecute(string parameter)
        {
            if (Enum.TryParse(parameter, true, out WorkflowConfiguration workflowConfiguration))
            {
                Workflow = workflowConfiguration;
                SignalsCollection.Children.Clear();
                OutputMessages.Clear();
                ResetBackingCollection();
            }
        }

        /// <summary>
        /// Broadcasts the new workflow to other view models, then sets the explorer's placeholder
        /// text. The default branch covers Unset and any other enum value.
        /// </summary>
        private void UpdateWorkflowConfiguration()
        {
            Messenger.Default.Send(SetWorkflowMessage.Create(this, Workflow));
            switch (Workflow)
            {
                case WorkflowConfiguration.WheelSpeeds:
                    ExplorerEmptyContentMessage = Resources.NothingToDisplayWheelSpeeds;
                    break;
                case WorkflowConfiguration.Passthrough:
                    ExplorerEmptyContentMessage = Resources.NothingToDisplayPassthrough;
                    break;
                case WorkflowConfiguration.Conversion:
                    ExplorerEmptyContentMessage = Resources.NothingToDisplayConversion;
                    break;
                default:
                    ExplorerEmptyContentMessage = Resources.NothingToDisplayUnset;
                    break;
            }
        }

        private void ToggleCheckForUpdatesAutomaticallyExecute()
        {
            Settings.Default.CheckForUpdatesAutomatically = !Settings.Default.CheckForUpdatesAutomatically;
            Settings.Default.Save();
        }

        /// <summary>
        /// Only the text "true", in any case, marks the check as explicit. Null, empty or any other
        /// text counts as an automatic check.
        /// </summary>
        private void CheckForUpdatesExecute (string parameter)
        {
            var isExplicit = !string.IsNullOrEmpty(parameter) && string.Equals(parameter, "true", StringComparison.InvariantCultureIgnoreCase);

            try
            {
                // The flag is raised before the updater runs and reset in finally. Because
                // GetUpdates is called synchronously, the command stays disabled only for the
                // length of that call.
                CheckingForUpdates = true;
                var updater = new Updater(Application.Current.MainWindow, isExplicit);
                updater.GetUpdates();
            }
            catch (Exception ex) // Make sure we don't crash if there are problems
            {
                // Any failure during the update check is logged and swallowed here, so the command
                // never throws to the UI.
                RLLogger.GetLogger().LogException(ex, false);
            }
            finally
            {
                CheckingForUpdates = false;
            }
        }

        private void DisplayHelpExecute()
        {
            // The workflow's numeric value picks the content id, for example 0 picks "Unset".
            MindTouchHelper.MindTouchLaunchCommand.Execute(contentIds[(int)workflow]);
        }

        private void ReleaseNotesExecute()
        {
            MindTouchHelper.MindTouchLaunchCommand.Execute(ReleaseNotesContentId);
        }

        /// <summary>
        /// The dialog starts in the last load folder, or in the user's documents folder when that
        /// folder no longer exists.
        /// </summary>
        private void LoadInboundFileExecute()
        {
            var existingFolder = Settings.Default.LastLoadFolderPath;
            if (!Directory.Exists(existingFolder))
            {
                existingFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            var dlg = new OpenFileDialog
            {
                Filter = $"{Resources.DbcFiles} (*.dbc)|*.dbc|{Resources.AllFiles} (*.*)|*.*",
                FilterIndex = 0,
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = "*.dbc",
                Title = Resources.LoadTitle,
                InitialDirectory = existingFolder
            };

            // Cancelling returns before the remembered folder is updated, so only a completed
            // choice changes the setting.
            if (dlg.ShowDialog(Application.Current.MainWindow) != true)
            {
                return;
            }

            // The folder is remembered and saved before loading, so it is kept even if the load
            // fails.
            Settings.Default.LastLoadFolderPath = Path.GetDirectoryName(dlg.FileName);
            Settings.Default.Save();

            LoadFile(dlg.FileName);
        }

        /// <summary>
        /// async void, so callers such as StartupDbc continue without waiting for the load. The DBC
        /// handler is a shared instance from IocProvider, and its CanFdFile and Details are read
        /// after the await, once this load has finished.
        /// </summary>
        private async void LoadFile(string path)
        {
            var dbcInbound = IocProvider.Instance.FdDbcHandler;
            await dbcInbound.Load(path);

            var signals = dbcInbound.CanFdFile.ToCanFdFullSignals();

            // The inbound bus's CAN FD mode is taken only from the first file loaded into an empty
            // explorer. Files added later do not change it.
            if (!SignalsCollection.Children.Any())
            {
                var inboundBusViewModel = IocProvider.Instance.InboundBusViewModel;
                inboundBusViewModel.CanFdMode = dbcInbound.CanFdFile.IsCanFd;
            }

            PopulateSignalsCollection(dbcInbound.Details, signals);
        }

        /// <summary>
        /// The workflow is applied first because SetWorkflowExecute empties the collections.
        /// Loading the configuration afterwards stops that clearing from wiping the loaded state.
        /// </summary>
        internal void StartupConfig(string workflowParameter, string configParameter)
        {
            SetWorkflowExecute(workflowParameter);
            Messenger.Default.Send(LoadAppConfigMessage.Create(configParameter));
        }

        /// <summary>
        /// As in StartupConfig, the workflow is set and cleared first, then the DBC load starts
        /// without being awaited.
        /// </summary>
        internal void StartupDbc(string workflowParameter, string sourceDbcParameter)
        {
            SetWorkflowExecute(workflowParameter);
            LoadFile(sourceDbcParameter);
        }

        /// <summary>
        /// Files are keyed by name without extension. Loading "Body.dbc" again removes the existing
        /// "Body" node and builds a fresh one, while output signals already chosen from it stay in
        /// BackingCollection.
        /// </summary>
        public void PopulateSignalsCollection(FileInfo fileInfo, List<CanFdFullSignal> signals)
        {
            var fileName = Path.GetFileNameWithoutExtension(fileInfo.Name);
            var fileModel = SignalsCollection.GetFileModelMatching(fileName);
            if (fileModel != null)
            {
                SignalsCollection.RemoveFile(fileModel);
            }


            //Multi file support
            fileModel = new FileModel
            {
                Name = fileName,
                Children = new ObservableCollection<TreeNodeModel>(signals.Select(s => s.Group).Distinct().Select(m => new MessageModel(m, signals.Where(s => s.Group == m))))
            };

            // One MessageModel is built per distinct Group, in order of first appearance. For
            // example, signals grouped A, B, A give two messages, A then B, with two signals under
            // A.
            SignalsCollection.Children.Add(fileModel);

            // The file is looked up again by name. If the lookup fails, the method returns before
            // expanding the node or doing any wheel selection.
            var expandFileModel = SignalsCollection.GetFileModelMatching(fileName);
            if (expandFileModel == null)
            {
                return;
            }

            expandFileModel.IsExpanded = true;

            RaisePropertyChanged(() => SignalsCollection);

            // Automatic selection happens only in the WheelSpeeds workflow. Other workflows leave
            // every loaded signal unchecked.
            if (Workflow != WorkflowConfiguration.WheelSpeeds)
            {
                return;
            }

            // Signals whose name maps to a known wheel are selected in WheelLocation order. Each
            // carries its wheel, so HandleVehicleDbCanSelected places it on that wheel's message,
            // and the checkbox then mirrors the SelectionState the handler sets.
            expandFileModel.GetSignalModels().Where(s => s.WheelSpeed() != WheelLocation.Unknown).Select(s => (s, location: s.WheelSpeed())).OrderBy(s => s.location).ToList().ForEach(m =>
            {
                var message = CanSignalSelectedMessage.Create(this, m.s.Signal, m.location);
                Messenger.Default.Send(message);
                m.s.IsChecked = message.SelectionState;
            });
            // Selection counts are refreshed once, after all wheel signals have been processed.
            Messenger.Default.Send(UpdateSelectionCountsMessage.Create());
        }

        /// <summary>
        /// Adds an edited or newly created signal to the "Custom" file. When sourceSignal is null
        /// the signal is brand new. Otherwise the source signal is removed from the custom tree and
        /// unselected before the edit is added and selected.
        /// </summary>
        private void ManageCustomSignal(CanFdFullSignal editedSignal, CanFdFullSignal sourceSignal)
        {
            if (sourceSignal == null)
            {
                // A brand new signal has no original, so its OriginalStartBit is derived from its
                // own Motorola bit order.
                editedSignal.OriginalStartBit = editedSignal.MotorolaLsbToMsb();
            }

            var customFileModel = SignalsCollection.GetFileModelMatching("Custom");
            var isNewCustomFile = false;

            // The custom workflow has no configuration list, so we need to ensure it's initialised
            // once a custom/edited signal is created
            if (customFileModel == null)
            {
                // A newly created custom file already contains the edited signal. isNewCustomFile
                // stops the branch below from adding that signal a second time.
                customFileModel = new FileModel
                {
                    Name = "Custom",
                    Children =
                        new ObservableCollection<TreeNodeModel>(
                            new[] { new MessageModel(editedSignal.Group, new[] { editedSignal }) })
                };

                SignalsCollection.Children.Add(customFileModel);
                isNewCustomFile = true;
            }


            // Stays false unless the source signal is found below, so a new signal's model is
            // added unchecked.
            var isChecked = false;

            // Clear up any instances of the edited signal in the workflow
            if (sourceSignal != null)
            {
                // The source signal is found by its identifier and then by signal. If it is not in
                // the custom tree, nothing is removed and no unselect is sent.
                var idMessage = customFileModel.GetMessageModelMatching(sourceSignal.Identifier);
                var signalModel = idMessage?.GetSignalModelMatching(sourceSignal);
                if (signalModel != null)
                {
                    idMessage.RemoveSignal(signalModel);
                    if (!idMessage.Children.Any())
                    {
                        customFileModel.RemoveMessage(idMessage);
                    }

                    // If the source signal was transmitted, keep it that way as an edit is a behind the scenes change. Otherwise
                    // the edit results in the signal "disappearing" from the user's perspective
                    isChecked = BackingCollection.Any(o => o.SourceSignal == sourceSignal);

                    //unselect the source signal
                    Messenger.Default.Send(CanSignalUnselectedMessage.Create(this, sourceSignal));
                }
            }

            // The edited signal goes into a new message when no message has its identifier. It is
            // added to the existing message only when the custom file was not just created,
            // because a new file already holds it.
            var newIdMessage = customFileModel.GetMessageModelMatching(editedSignal.Identifier);
            if (newIdMessage == null)
            {
                customFileModel.Children.Add(new MessageModel(editedSignal.Group, new[] { editedSignal }));
            }
            else if (!isNewCustomFile)
            {
                newIdMessage.Children.Add(new SignalModel(editedSignal) { IsSelected = isChecked });
            }

            // Handled synchronously by Handle(CanSignalSelectedMessage), which adds the signal to
            // BackingCollection and records SelectionState on the message object before Send
            // returns.
            var message = CanSignalSelectedMessage.Create(this, editedSignal);
            Messenger.Default.Send(message);

            // The checkbox is updated only when the message already existed. A message created
            // just above keeps its signal model's default state.
            if (newIdMessage != null)
            {
                newIdMessage.GetSignalModelMatching(editedSignal).IsChecked = message.SelectionState;
            }

            Messenger.Default.Send(UpdateSelectionCountsMessage.Create());

            //update the list with the most recent data
            AllocateSignalsToMessages();
        }

        /// <summary>
        /// Rebuilds the single vehicle file from a picked make and model, auto-selects its
        /// wheel-speed signals and copies the model's bus settings to the inbound bus. A null model
        /// does nothing.
        /// </summary>
        private void ManageVehicleModel(Melmevo.CanPackage.Manufacturer make, Melmevo.CanPackage.Model model, List<Melmevo.CanPackage.Signal> signals)
        {
            if (model == null)
            {
                return;
            }

            // Rebuild if exists
            var modelName = $"{make.Name} {model.Name}";
            // An existing vehicle file is reused when its name matches "make model"
            // case-insensitively. Otherwise it is removed and replaced, so only one vehicle stays
            // in the explorer.
            var fileModel = SignalsCollection.GetVehicleFileModel() ?? new FileModel { Name = modelName, IsVehicle = true };
            if (!string.Equals(fileModel.Name, modelName, StringComparison.InvariantCultureIgnoreCase))
            {
                SignalsCollection.RemoveFile(fileModel);
                fileModel = new FileModel { Name = modelName, IsVehicle = true };
            }

            // Signals are numbered from 1 in list order. The third signal gets number 3, which
            // becomes its Identifier and the suffix of its Group, and its length is forced to the
            // fixed outbound wheel-speed length.
            var fullSignals = signals.Select((s, i) => (signal: s.ToFdFullSignal(), number: (uint)i + 1)).ToList();
            fullSignals.ForEach(s =>
            {
                s.signal.Name = s.signal.DataSignal.Name;
                s.signal.Group = $"{Constants.WheelSpeed} {s.number}";
                s.signal.Length = Constants.WheelSpeedOutboundSignalLength;
                s.signal.Identifier = s.number;
                s.signal.IsEncrypted = true;
            });

            // Every signal has its own Group, so each message model holds exactly one signal. The
            // children are replaced wholesale, so an earlier tree for the same vehicle is
            // discarded.
            fileModel.Children = new ObservableCollection<TreeNodeModel>(fullSignals.Select(s => s.signal.Group).Distinct().Select(m => new MessageModel(m, fullSignals.Where(s => s.signal.Group == m).Select(s => s.signal))));
            if (!SignalsCollection.Children.Contains(fileModel))
            {
                SignalsCollection.Children.Add(fileModel);
            }

            // The vehicle file is fetched again from the tree and expanded, and that fetched node
            // is the one the loop below reads.
            fileModel = SignalsCollection.GetVehicleFileModel();
            fileModel.IsExpanded = true;

            foreach (var fullSignal in fullSignals)
            {
                // The message is found by the signal's number, which was also used as its
                // Identifier. The signal inside it is matched the same way.
                var messageModel = fileModel.GetMessageModelMatching(fullSignal.number);
                //Expand just in case user has previously collapsed it
                messageModel.IsExpanded = true;
                var sigModel = messageModel.Children.OfType<SignalModel>().FirstOrDefault(s => s.Signal.Identifier == fullSignal.number);
                if (sigModel == null)
                {
                    continue;
                }

                var wheel = sigModel.WheelSpeed();
                sigModel.IsChecked = wheel != WheelLocation.Unknown;
                // A signal whose name gives no wheel is unselected first. The following select
                // still runs, and the handler may then place it in a free wheel slot.
                if (wheel == WheelLocation.Unknown)
                {
                    Messenger.Default.Send(CanSignalUnselectedMessage.Create(this, fullSignal.signal));
                }

                // Sent with this as sender, so HandleVehicleDbCanSelected uses the given wheel as
                // it is, and the checkbox then takes the resulting SelectionState.
                var message = CanSignalSelectedMessage.Create(this, sigModel.Signal, wheel);
                Messenger.Default.Send(message);
                sigModel.IsChecked = message.SelectionState;
            }

            RaisePropertyChanged(() => SignalsCollection);

            // Termination is copied directly. The baud rate is mapped to one of four display
            // strings, and any other rate keeps the inbound bus's current selection.
            var inboundBusViewModel = IocProvider.Instance.InboundBusViewModel;
            inboundBusViewModel.Termination = model.Termination;
            inboundBusViewModel.SelectedBusRate =
                model.BaudRate == Melmevo.CanPackage.BaudRate._125 ? Resources.Rate125 :
                model.BaudRate == Melmevo.CanPackage.BaudRate._250 ? Resources.Rate250 :
                model.BaudRate == Melmevo.CanPackage.BaudRate._500 ? Resources.Rate500 :
                model.BaudRate == Melmevo.CanPackage.BaudRate._1000 ? Resources.Rate1000 :
                inboundBusViewModel.SelectedBusRate;

            Messenger.Default.Send(UpdateSelectionCountsMessage.Create());
        }

        /// <summary>
        /// Validates the cards, writes the INI and optional DBC output, and then offers to save the
        /// configuration.
        /// </summary>
        private void GenerateOutputExecute()
        {
            // In WheelSpeeds every card may hold at most one signal.
            if (Workflow == WorkflowConfiguration.WheelSpeeds && !MessagesValid())
            {
                MessageBox.Show(Resources.InvalidWheelMessagesMessage, Resources.InvalidWheelMessagesTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Counts each distinct identifier. For example, identifiers 1025, 1025 and 1026 give a
            // count of 2 for 1025, so the warning is shown and nothing is written.
            if (OutputMessages.Select(m => m.Identifier).Distinct().Select(m => (id: m, count: OutputMessages.Count(c => c.Identifier == m))).ToList().Any(x => x.count != 1))
            {
                MessageBox.Show(Resources.DuplicateCanIds, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Cards with identifier 0 are left out. This class receives the message itself, so
            // WriteOutputExecute runs synchronously here, before the configuration save dialog.
            // Cancelling that dialog does not undo files already written.
            Messenger.Default.Send(CanGatewaySetup.Messages.OutputMessages.Create(this, OutputMessages.Where(x => x.Identifier != 0).ToList()));

            var dlg = new SaveFileDialog
            {
                FileName = $"{Resources.ConfigurationFilename}",
                DefaultExt = "*.cgsc",
                Filter = $"{Resources.CanGatewaySetupConfigurationFiles} (*.cgsc)|*.cgsc",
                FilterIndex = 0,
                OverwritePrompt = true,
                Title = Resources.SaveConfigurationTitle
            };

            if (dlg.ShowDialog() == true)
            {
                Messenger.Default.Send(SaveAppConfigMessage.Create(dlg.FileName));
            }
        }

        /// <summary>
        /// Returns the first unused name made from the prefix and a counter starting at 1. For
        /// example, if prefix1 and prefix2 exist, prefix3 is returned. The current names are read
        /// on each call, so successive renames get different names.
        /// </summary>
        private string GetNextMessageName()
        {
            uint i = 0;
            var currentNames = OutputMessages.Select(m => m.Name).ToList();
            string nextName;

            do
            {
                i += 1;
                nextName = $"{Resources.Next_Message_Name}{i}";
            } while (currentNames.Contains(nextName));

            return nextName;
        }

        /// <summary>
        /// A user-created card starts with IsRemovable set to false, so allocation does not delete
        /// it while it is empty. Its SourceMessageId comes from the count-down range, which keeps
        /// it separate from the cards built for inbound messages.
        /// </summary>
        private void CreateNewMessageExecute()
        {
            OutputMessages.Add(
                new OutputMessageViewModel { Name = GetNextMessageName(), Identifier = GetNextMessageId(), SourceMessageId = GetNextNewMessageSourceId(), IsRemovable = false });

            RaisePropertyChanged(() => HasOutputMessages);
        }

        /// <summary>
        /// True only if every card holds zero or one signal.
        /// </summary>
        private bool MessagesValid()
        {
            return OutputMessages.Select(m => m.Signals.Count).All(s => s >= 0 && s <= 1);
        }

        /// <summary>
        /// Rebuilds the cards from BackingCollection. In WheelSpeeds it only refills the fixed
        /// wheel messages. Otherwise it groups signals by target message, packs each group with
        /// SignalArranger, resizes the set of cards for that group to match, refills them, drops
        /// empty removable cards and renames duplicate names.
        /// </summary>
        public void AllocateSignalsToMessages()
        {
            if (Workflow == WorkflowConfiguration.WheelSpeeds)
            {
                AllocateVehicleSignals();
                return;
            }

            // Each distinct TargetMessageId is arranged on its own, and its cards are those whose
            // SourceMessageId equals that id.
            var messageIds = BackingCollection.Select(s => s.TargetMessageId).Distinct().ToList();
            // A null CanFdMode on the outbound bus counts as classic CAN.
            var messageSize = IocProvider.Instance.OutboundBusViewModel.CanFdMode == true ? MessageSize.CanFd : MessageSize.Can;

            foreach (var messageId in messageIds)
            {
                var signalsMatchingIdentifier = BackingCollection.Where(s => s.TargetMessageId == messageId).ToList();

                //order by custom sort order first
                var customSorted = signalsMatchingIdentifier.Where(s => s.SortOrder != Constants.NotSorted).OrderBy(s => s.SortOrder).ToList();

                // Signals with a custom SortOrder come first, in ascending order. The rest follow
                // by length, longest first, using the converted length when a conversion exists.
                // For example, unsorted signals of 8, 16 and 1 bits are placed as 16, 8, 1.
                var unsorted = signalsMatchingIdentifier.Except(customSorted).OrderByDescending(s => s.OutputConvertedSignal?.Length ?? s.SourceSignal.Length).ToList();
                customSorted.AddRange(unsorted);
                signalsMatchingIdentifier = customSorted;

                var arranger = new SignalArranger(messageSize);

                // The arranger returns the per-message bit layouts, the ids of signals it could
                // not place, and the signals that overflowed.
                var (arrangedMessages, errors, overflowingSignals) = arranger.ArrangeSignals(signalsMatchingIdentifier, messageId);

                // Set errors on the failed signals first
                foreach (var signal in signalsMatchingIdentifier)
                {
                    // The error flag is recomputed for every signal, so a signal that now fits
                    // loses an earlier error.
                    signal.HasError = errors.Contains(signal.Id);
                }

                // And after setting a signal in error, highlight any signal that has outstanding conversions in an error message
                if (overflowingSignals.Any())
                {
                    // Overflowing signals are matched back by name, using the converted name when
                    // there is one. Items that match no signal are skipped.
                    foreach (var signal in overflowingSignals.Select(item => signalsMatchingIdentifier.FirstOrDefault(s => string.Equals(item.Name, s.OutputConvertedSignal?.Name ?? s.SourceSignal.Name))).Where(s => s != null))
                    {
                        signal.HasError = true;
                    }
                }

                // Surplus cards for this id are removed from the end of the matching list until
                // the count equals the number of arranged messages.
                var messages = GetOutputMessagesFor(messageId);
                while (messages.Count > arrangedMessages.Count)
                {
                    OutputMessages.Remove(messages.Last());
                    messages = GetOutputMessagesFor(messageId);
                }

                // Missing cards get the next free identifier. Ids above 2047, the largest 11-bit
                // standard CAN id, and up to 0x1FFFFFFF, the 29-bit maximum, are marked extended.
                // For example, 2048 is extended and 1030 is not.
                while (messages.Count < arrangedMessages.Count)
                {
                    var id = GetNextMessageId();
                    var extended = id > 2047 && id <= 0x1FFFFFFF;
                    OutputMessages.Add(new OutputMessageViewModel { Identifier = id, SourceMessageId = messageId, Extended = extended });
                    messages = GetOutputMessagesFor(messageId);
                }

                // All cards for this id are emptied before refilling, so signals no longer
                // arranged to them disappear.
                messages.ForEach(m => m.Signals.Clear());

                for (var i = 0; i < arrangedMessages.Count; i++)
                {
                    var message = messages[i];
                    var bitPositions = arrangedMessages[i].bits;
                    message.SignalPositions = bitPositions;
                    // Consumed bits counts positions that are either used or unusable. For
                    // example, 12 used bits and 4 unusable bits give 16.
                    message.ConsumedBits = (uint)bitPositions.Count(s => s.IsUnusable || s.IsUsed);

                    // Signal ids taken from the bit layout are ordered by their SortOrder. Ids
                    // without a matching signal use the NotSorted value, and each signal is added
                    // to a card only once.
                    var sigIds = bitPositions.SelectMany(e => e.Ids).Distinct().Select(sigId => (sigId, Order: signalsMatchingIdentifier.FirstOrDefault(s => s.Id == sigId)?.SortOrder ?? Constants.NotSorted)).OrderBy(x => x.Order).ToList();
                    foreach (
                        var item in sigIds)
                    {
                        var outputSignal = signalsMatchingIdentifier.FirstOrDefault(s => s.Id == item.sigId);
                        if (outputSignal != null && !message.Signals.Contains(outputSignal))
                        {
                            message.Signals.Add(outputSignal);
                        }
                    }
                }
            }

            // Any card that received signals becomes removable, including user-created ones, so
            // emptying it later deletes it.
            var messagesWithSignals = OutputMessages.Where(m => m.Signals.Any());
            foreach (var message in messagesWithSignals)
            {
                message.IsRemovable = true;
            }

            // The list is copied first because removing cards while iterating the collection
            // itself is not allowed.
            var emptyRemovableMessages = OutputMessages.Where(m => !m.Signals.Any() && m.IsRemovable).ToList();
            foreach (var message in emptyRemovableMessages)
            {
                OutputMessages.Remove(message);
            }

            // For each name used more than once, the card with the lowest Identifier keeps it and
            // the others are renamed. For example, two cards named X with ids 1030 and 1025 keep X
            // on 1025.
            var duplicates = OutputMessages.Select(m => (m.Name, Count: OutputMessages.Count(o => string.Equals(o.Name, m.Name)))).Distinct().Where(x => x.Count > 1);
            foreach (var duplicate in duplicates)
            {
                foreach (var item in
                    OutputMessages.Where(m => string.Equals(m.Name, duplicate.Name)).OrderBy(m => m.Identifier)
                        .Skip(1).ToList())
                {
                    item.Name = GetNextMessageName();
                }
            }

            // Used bit totals are recalculated for every card after all reassignments.
            RecalculateMessageLengths();

            //If Wheel speeds, we do not have a concept of "Unidentified" signals
            if (Workflow == WorkflowConfiguration.Conversion)
            {
                // Signal and conversion counters are refreshed only in the Conversion workflow.
                UpdateSignalCounts();
            }

            // Make sure the UI gets updated with no longer existing messages
            RaisePropertyChanged(() => HasOutputMessages);
            RaisePropertyChanged(() => IsSaveEnabled);
        }

        /// <summary>
        /// Counts up from 1025 to the first identifier no card uses. For example, with 1025 and
        /// 1026 taken, 1027 is returned.
        /// </summary>
        private uint GetNextMessageId()
        {
            var extantMessages = OutputMessages.Select(m => m.Identifier).ToList();

            var id = 1025u;
            while (extantMessages.Contains(id))
            {
                id++;
            }

            return id;
        }

        /// <summary>
        /// A source message id of its own for a new message, so that the cards dropped into it stay there: counted down
        /// from the top, above every inbound CAN identifier (29 bits, with bit 31 set for an extended one)
        /// </summary>
        private uint GetNextNewMessageSourceId()
        {
            // Starts at uint.MaxValue, 4294967295, and steps down past any value already used as a
            // SourceMessageId.
            var id = uint.MaxValue;
            while (OutputMessages.Any(m => m.SourceMessageId == id))
            {
                id--;
            }

            return id;
        }

        /// <summary>
        /// Adjusts the message lengths depending on the reassigned signals
        /// </summary>
        private void RecalculateMessageLengths()
        {
            // For each card, sums a length per signal: the converted length for modified signals,
            // otherwise the number of layout positions the arranger gives the source signal. Null
            // entries add 0.
            foreach (var outputMessage in OutputMessages)
            {
                // A classic CAN arranger is used for this measurement whatever the bus mode.
                var arranger = new SignalArranger(MessageSize.Can);
                uint total = 0;
                foreach (var signal in outputMessage.Signals)
                {
                    var length = 0u;
                    if (signal != null)
                    {
                        if (signal.IsModified)
                        {
                            length = signal.OutputConvertedSignal.Length;
                        }
                        else
                        {
                            length = (uint)arranger.PlaceSignal(signal.SourceSignal).arrangeSignal.SignalLayout.Count;
                        }
                    }

                    total += length;
                }

                outputMessage.UsedBits = total;
            }
        }

        /// <summary>
        /// Each wheel card is emptied and then given the first backing signal with the same Wheel.
        /// A card with no match is left empty.
        /// </summary>
        private void AllocateVehicleSignals()
        {
            foreach (var outputMessage in OutputMessages)
            {
                outputMessage.Signals.Clear();
                var signal = BackingCollection.FirstOrDefault(s => s.Wheel == outputMessage.Wheel);
                if (signal != null)
                {
                    outputMessage.Signals.Add(signal);
                    // UsedBits is the source length of the single placed signal.
                    outputMessage.UsedBits = (uint)outputMessage.Signals.Sum(s => s.SourceSignal.Length);
                }
            }

            RaisePropertyChanged(() => HasOutputMessages);
            RaisePropertyChanged(() => IsSaveEnabled);
        }

        /// <summary>
        /// Counts unmodified backing signals as signals and modified ones as conversions, then
        /// formats labels such as "Signals: 3/" followed by the maximum. A zero count gives an
        /// empty label.
        /// </summary>
        private void UpdateSignalCounts()
        {
            if ((BackingCollection?.Count ?? 0) == 0)
            {
                SignalsUsedCount = ConversionsUsedCount = string.Empty;
            }

            //BackingCollection will always contain signal instances related to the middle column
            SignalCount = BackingCollection.Count(s => !s.IsModified);
            ConversionCount = BackingCollection.Count(s => s.IsModified);

            SignalsUsedCount = SignalCount == 0 ? string.Empty : $"{Resources.SignalsLabel}: {SignalCount}/{Constants.MaximumStandardSignals}";
            ConversionsUsedCount = ConversionCount == 0 ? string.Empty : $"{Resources.ConversionsLabel}: {ConversionCount}/{Constants.MaximumSignalConversions}";
            // SignalErrors shows the errors label when at least one backing signal has HasError
            // set, and is empty otherwise.
            SignalErrors = BackingCollection.Count(x => x.HasError) == 0 ? string.Empty : $"{Resources.ErrorsLabel}";
        }

        /// <summary>
        /// Writes the INI for the given cards to a timestamped subfolder of a chosen folder and to
        /// the gateway when one is present. For Conversion and WheelSpeeds it then also saves a DBC
        /// file.
        /// </summary>
        private void WriteOutputExecute(List<OutputMessageViewModel> messages)
        {
            // The creator receives the inverse of usesCustom, so it is true only for Passthrough
            // and Unset.
            var usesCustom = Workflow == WorkflowConfiguration.Conversion || Workflow == WorkflowConfiguration.WheelSpeeds;
            var (signals, iniContent) = IocProvider.Instance.OutputCreator.CreateIniContent(messages, !usesCustom, workflow);

            var outputFolder = GetOutputFolder();
            // The subfolder is named from local time as year-month-day_hour-minute-second, so runs
            // in different seconds get different folders.
            var folderName = $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss}";

            // Cancelling the folder dialog skips the local INI copy, but the gateway write is
            // still attempted.
            if (!string.IsNullOrEmpty(outputFolder))
            {
                outputFolder = Path.Combine(outputFolder, folderName);
                Directory.CreateDirectory(outputFolder);
                File.WriteAllText(Path.Combine(outputFolder, Constants.IniFilename), iniContent);
            }

            // gatewayDetected reports only whether a drive was found. The copy hint appears only
            // when none was found, not when the firmware check fails or the user declines.
            WriteToGateway(iniContent, out var gatewayDetected);
            if (!gatewayDetected)
            {
                MessageBox.Show(Resources.CopyIniToGatewayMessage, Resources.CopyIniToGatewayTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // Passthrough and Unset stop here with no DBC file.
            if (!usesCustom)
            {
                return;
            }

            // When not writing to the gateway, save in the default folder with the new folder name
            if (string.IsNullOrEmpty(outputFolder))
            {
                // When the folder dialog was cancelled, the DBC file defaults to the timestamped
                // subfolder under the last save folder.
                outputFolder = Path.Combine(Settings.Default.LastSaveFolderPath, folderName);
            }

            var dbcFilename = Path.Combine(outputFolder, Constants.DbcFilename);
            dbcFilename = GetOutputFilename(dbcFilename, $"{Resources.DbcFiles} (*.dbc)|*.dbc|{Resources.AllFiles} (*.*)|*.*", "*.dbc", Resources.SaveDbcTitle);
            // Cancelling the DBC dialog ends the method with nothing saved.
            if (string.IsNullOrEmpty(dbcFilename))
            {
                return;
            }

            // The chosen folder is created if it is missing, since the default path may point to a
            // subfolder that does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(dbcFilename) ?? string.Empty);
            CreateDbcFile(dbcFilename, signals);
        }

        /// <summary>
        /// Copies the INI to the gateway drive only after three checks pass: a drive letter was
        /// found, the firmware is supported and the user answers Yes.
        /// </summary>
        private void WriteToGateway(string iniContent, out bool canGatewayDetected)
        {
            var handler = new UsbDriveHandler();
            var gatewayDriveLetter = handler.GetDriveLetter();

            canGatewayDetected = !string.IsNullOrEmpty(gatewayDriveLetter);
            if (!canGatewayDetected)
            {
                return;
            }

            if (!GatewayHasSupportedFirmware(gatewayDriveLetter))
            {
                return;
            }

            if (MessageBox.Show(Resources.WriteIniToGateway, Resources.CanGatewayDetected, MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            // The content is written to a temporary file first and then moved over the gateway's
            // file with overwrite enabled, replacing any existing one.
            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
            File.WriteAllText(tempPath, iniContent);
            File.Move(tempPath, Path.Combine(gatewayDriveLetter ?? string.Empty, Constants.IniFilename), true);
        }

        /// <summary>
        /// Returns true only when the drive root holds files, a readme exists and its application
        /// version is at least the configured minimum.
        /// </summary>
        private bool GatewayHasSupportedFirmware(string gatewayDriveLetter)
        {
            var success = false;

            // Check the drive isn't empty
            var gatewayRoot = Path.Combine(gatewayDriveLetter);
            // A drive with no files at its root is treated as unsupported.
            if (!Directory.GetFiles(gatewayRoot).Any())
            {
                return false;
            }

            // Check the gateway firmware version
            var readmePath = Path.Combine(gatewayDriveLetter ?? string.Empty, Constants.ReadMeFilename);
            if (!File.Exists(readmePath))
            {
                return false;
            }
            // Captures three dot-separated numbers after "Application" and a bold tag. For
            // example, text containing <p>Application <b>2.3.1 yields "2.3.1". Anything else fails
            // the check silently.
            var match = Regex.Match(File.ReadAllText(readmePath), @"<p>Application\s<b>(\d+\.\d+\.\d+)");
            if (!match.Success)
            {
                return false;
            }

            // The minimum version comes from settings text, so a malformed setting throws here.
            var minimumVersion = new Version(Settings.Default.MinimumSupportedFirmwareVersion);
            var deviceFirmwareParts = match.Groups[1].ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var deviceFirmwareVersion = new Version(int.Parse(deviceFirmwareParts[0]), int.Parse(deviceFirmwareParts[1]), int.Parse(deviceFirmwareParts[2]));
            // For example, device 2.3.1 against a minimum of 2.4.0 compares lower, so the user is
            // told and false is returned.
            if (deviceFirmwareVersion.CompareTo(minimumVersion) < 0)
            {
                MessageBox.Show(string.Format(Resources.FirmwareNotSupportedMessage, deviceFirmwareVersion, minimumVersion),
                    Resources.FirmwareNotSupportedTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                success = true;
            }
            
            return success;
        }

        /// <summary>
        /// Returns the chosen folder, or an empty string on cancel. A new choice that differs from
        /// the saved folder, ignoring case, is persisted.
        /// </summary>
        private string GetOutputFolder()
        {
            var defaultFolder = Settings.Default.LastSaveFolderPath;
            var dlg = new System.Windows.Forms.FolderBrowserDialog { Description = Resources.SelectFolderDescription, ShowNewFolderButton = true, SelectedPath = defaultFolder };

            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return string.Empty;
            }

            defaultFolder = dlg.SelectedPath;
            if (!string.IsNullOrEmpty(defaultFolder) && !string.Equals(defaultFolder, Settings.Default.LastSaveFolderPath, StringComparison.InvariantCultureIgnoreCase))
            {
                Settings.Default.LastSaveFolderPath = defaultFolder;
                Settings.Default.Save();
            }

            return defaultFolder;
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog is cancelled. The dialog
        /// opens in the folder of the suggested file name.
        /// </summary>
        private string GetOutputFilename(string filename, string filter, string defaultExtension, string title)
        {
            var dlg = new SaveFileDialog
            {
                Filter = filter,
                FilterIndex = 0,
                FileName = filename,
                InitialDirectory = Path.GetDirectoryName(filename) ?? string.Empty,
                DefaultExt = defaultExtension,
                Title = title
            };

            if (!dlg.ShowDialog(Application.Current.MainWindow).Value)
            {
                return string.Empty;
            }

            return dlg.FileName;
        }

        /// <summary>
        /// The file's CAN FD flag follows the outbound bus mode, with a null mode treated as false.
        /// </summary>
        private void CreateDbcFile(string dbcFilename, Collection<CanFdFullSignal> signals)
        {
            var fdFile = signals.ToCanFdFile();
            fdFile.IsCanFd = IocProvider.Instance.OutboundBusViewModel.CanFdMode == true;
            IocProvider.Instance.FdDbcHandler.Save(dbcFilename, fdFile);
        }

        /// <summary>
        /// Adds one card per WheelLocation value other than Unknown. Each card's identifier is
        /// 0x400 plus the wheel's numeric value, so a wheel with value 2 gets 0x402, which is 1026.
        /// </summary>
        private void MakeWheelOutputMessages()
        {
            OutputMessages.AddRange(((WheelLocation[])Enum.GetValues(typeof(WheelLocation))).Where(w => w != WheelLocation.Unknown).Select(w => new OutputMessageViewModel
            {
                //arbitrary but needs to be unique
                Identifier = 0x400 + (uint)w,
                Wheel = w
            }));
        }

        /// <summary>
        /// Assigns the signal to the lowest-identifier card with no signals. Emptiness is judged
        /// from the cards as the last allocation filled them. Returns false when every card is
        /// taken.
        /// </summary>
        private bool AssignUnknownWheelSignal(CanFdFullSignal signal)
        {
            var firstAvailableMessage = OutputMessages.Where(o => !o.Signals.Any()).OrderBy(o => o.Identifier).FirstOrDefault();
            if (firstAvailableMessage == null)
            {
                return false;
            }

            // The signal takes the wheel of the chosen card, and AllocateVehicleSignals later
            // moves it onto that card.
            BackingCollection.Add(OutputSignalViewModel.Create(signal, firstAvailableMessage.Wheel));
            return true;
        }

        /// <summary>
        /// Places a signal on the card for its wheel. A wheel already in use is replaced only when
        /// both signals come from the same explorer file. Returns false for Unknown, for a missing
        /// card or for a cross-file conflict.
        /// </summary>
        private bool AssignKnownWheelSignal(CanFdFullSignal signal, WheelLocation wheelLocation)
        {
            if (wheelLocation == WheelLocation.Unknown)
            {
                return false;
            }

            var message = OutputMessages.FirstOrDefault(o => o.Wheel == wheelLocation);

            if (message == null)
            {
                return false;
            }

            if (!message.Signals.Any())
            {
                BackingCollection.Add(OutputSignalViewModel.Create(signal, wheelLocation));
            }
            else
            {
                var oldSignal = message.Signals.First();
                var oldFile = SignalsCollection.GetFileModelMatching(oldSignal.SourceSignal);
                // Files are compared by name. An old signal with no file compares against the
                // empty string.
                if (!string.Equals(SignalsCollection.GetFileModelMatching(signal).Name, oldFile?.Name ?? string.Empty))
                {
                    if (!wheelInUseWarningShown)
                    {
                        MessageBox.Show(Resources.WheelInUseMessage, Resources.WheelInUseTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        wheelInUseWarningShown = true;
                    }

                    return false;
                }

                // The old occupant is removed from the backing list directly, and an unselect
                // notification is sent for its source signal.
                BackingCollection.Remove(oldSignal);
                Messenger.Default.Send(CanSignalUnselectedMessage.Create(this, oldSignal.SourceSignal, true));

                // The new entry is added only after that unselect has been handled, so the
                // handler's wheel-based removal cannot take out the new entry.
                BackingCollection.Add(OutputSignalViewModel.Create(signal, wheelLocation));
            }

            return true;
        }

        /// <summary>
        /// Creates the wheel cards on the first selection and then decides where the signal goes.
        /// </summary>
        private void HandleVehicleDbCanSelected(CanSignalSelectedMessage message)
        {
            if (!HasOutputMessages)
            {
                MakeWheelOutputMessages();
            }

            var wheelLocation = message.Wheel;

            // If selected by checkbox, we need to decide on the wheel
            // location based on prior recognition. Otherwise the wheel
            // location will be Unknown for the signal arrays
            if (!Equals(message.Sender, this) && message.Wheel == WheelLocation.Unknown)
            {
                // A signal checked from elsewhere arrives without a wheel, so the wheel is read
                // from its name. Signals sent by this class keep the wheel they were given.
                wheelLocation = message.Signal.Name.WheelSpeed();
            }

            // A slot is free while fewer signals are placed than there are cards. For example,
            // with 4 cards and 4 placed signals, an Unknown signal goes to AssignKnownWheelSignal,
            // which returns false and leaves the checkbox cleared.
            var needsSelection = OutputMessages.SelectMany(o => o.Signals).Count() < OutputMessages.Count;
            message.SelectionState = needsSelection;
            message.SelectionState = wheelLocation == WheelLocation.Unknown && needsSelection ? AssignUnknownWheelSignal(message.Signal) : AssignKnownWheelSignal(message.Signal, wheelLocation);

            Messenger.Default.Send(UpdateSelectionCountsMessage.Create());
        }

        /// <summary>
        /// Removes backing entries whose source name matches case-insensitively. ExplorerOnly ends
        /// only this helper, and the shared tail of Handle(CanSignalUnselectedMessage) still runs.
        /// </summary>
        private void HandleVehicleDbCanUnselected(CanSignalUnselectedMessage message)
        {
            if (message.ExplorerOnly)
            {
                return;
            }

            // Signals mistakenly unselected multiple times and we end up with null exception
            BackingCollection.RemoveAll(s => string.Equals(s.SourceSignal.Name, message.Signal.Name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Deletes a signal entirely: from the backing list, from every card and from the custom
        /// explorer tree. Empty custom messages and an empty custom file are removed with it.
        /// </summary>
        private void Handle(RemoveSignalMessage message)
        {
            if (message.Signal == null)
            {
                return;
            }

            // Must ensure scroll positions are maintained after the rug is pulled from under us in the orange and green columns
            Messenger.Default.Send(GetScrollViewerPositionMessage.Create());

            // Remove reference signals if no longer used, they disappear from the UI
            BackingCollection.Where(o => o.SourceSignal == message.Signal).ToList().ForEach(m =>
            {
                // The list is copied before removal so that removing entries does not disturb the
                // enumeration.
                BackingCollection.Remove(m);
                // The entry is removed from every card, since allocation has not yet run to clear
                // it.
                OutputMessages.ToList().ForEach(o => o.Signals.Remove(m));
            });

            // Clear up explorer columns
            var customFile = SignalsCollection.GetFileModelMatching("Custom");
            // Only the custom file is searched, so removing a signal that belongs to a loaded DBC
            // file leaves the explorer unchanged.
            var messageModel = customFile?.GetMessageModelMatching(message.Signal.Identifier);
            if (messageModel != null)
            {
                messageModel.RemoveSignal(message.Signal);
            }

            if (messageModel != null && !messageModel.HasChildren())
            {
                customFile.RemoveMessage(messageModel);
            }

            if (customFile != null && !customFile.HasChildren())
            {
                SignalsCollection.RemoveFile(customFile);
            }

            // With no backing signals left, every card is cleared, including user-created ones.
            if (BackingCollection == null || !BackingCollection.Any())
            {
                OutputMessages.Clear();
            }

            // Reallocation runs before the scroll positions are restored, so the restore applies
            // to the rebuilt cards.
            AllocateSignalsToMessages();
            Messenger.Default.Send(SetScrollViewerPositionMessage.Create());
        }

        /// <summary>
        /// Applies an edit when the signal editor closes with a signal. With no signal, it asks for
        /// the currently selected item instead.
        /// </summary>
        private void Handle(HideSignalEditorMessage message)
        {
            // Messages sent by this class or by the signal converter are ignored. This is why the
            // HideSignalEditorMessage sends elsewhere in this class do not loop back.
            if (message.Sender == this || message.Sender.GetType() == typeof(SignalConverterViewModel))
            {
                return;
            }

            if (message.Signal == null)
            {
                Messenger.Default.Send(QuerySelectedItemMessage.Create());
                return;
            }

            ManageCustomSignal(message.Signal, message.Original);
        }

        /// <summary>
        /// Entry point for any signal selection. It rejects multiplexed signals, defers to the
        /// wheel logic in WheelSpeeds and otherwise appends a new output signal, then reallocates
        /// and refreshes the converter's bit view.
        /// </summary>
        private void Handle(CanSignalSelectedMessage message)
        {
            // Any multiplexor role other than a normal signal is refused. The unselect that
            // follows is also handled by this class, which removes the signal and reallocates.
            if (message.Signal.MultiplexorType != MultiplexorType.NormalSignalOrSwitchValue)
            {
                MessageBox.Show(Resources.MultiplexingNotSupportedMessage, Resources.MultiplexingNotSupportedTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                message.SelectionState = false;
                Messenger.Default.Send(CanSignalUnselectedMessage.Create(this, message.Signal));
                return;
            }

            if (Workflow == WorkflowConfiguration.WheelSpeeds)
            {
                HandleVehicleDbCanSelected(message);
            }
            else
            {
                // A signal already on some card is ignored without reallocation. This is checked
                // against the cards, not against BackingCollection.
                if (OutputMessages.SelectMany(m => m.Signals).Any(s => s.SourceSignal == message.Signal))
                {
                    return;
                }

                var outputSignals = OutputMessages.SelectMany(m => m.Signals).ToList();
                var conversions = outputSignals.Count(s => s.IsModified);
                // The cap counts only unmodified signals already on cards. For example, if the cap
                // were 10, ten plain signals plus two conversions would refuse an eleventh plain
                // signal.
                if (outputSignals.Count - conversions >= Constants.MaximumStandardSignals)
                {
                    message.SelectionState = false;
                    Messenger.Default.Send(CanSignalUnselectedMessage.Create(this, message.Signal));
                    return;
                }
                else
                {
                    // A null result ends the handler early, skipping reallocation.
                    var signal = OutputSignalViewModel.Create(message.Signal);
                    if (signal == null)
                    {
                        return;
                    }

                    // An over-length signal is shortened to the maximum, on its converted form
                    // when one exists and otherwise on the source signal itself.
                    if ((signal.OutputConvertedSignal?.Length ?? signal.SourceSignal.Length) > Constants.MaximumSignalLength)
                    {
                        if (signal.OutputConvertedSignal != null)
                        {
                            signal.OutputConvertedSignal.Length = Constants.MaximumSignalLength;
                        }
                        else
                        {
                            signal.SourceSignal.Length = Constants.MaximumSignalLength;
                        }

                        if (!signalTooLongWarningShown)
                        {
                            MessageBox.Show(Resources.SignalTooLongMessage, Resources.SignalTooLongTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            signalTooLongWarningShown = true;
                        }
                    }

                    // The converter is only told to select the new signal when it reports no
                    // unsaved changes, so pending edits are not replaced.
                    var isDirtyQuery = QuerySignalConverterIsDirtyMessage.Create(this);
                    Messenger.Default.Send(isDirtyQuery);

                    if (!isDirtyQuery.IsDirty)
                    {
                        Messenger.Default.Send(SignalSelectedMessage.Create(this, signal.Id));
                    }

                    BackingCollection.Add(signal);
                }
            }

            // In both workflows the cards are rebuilt, and the converter's bit view is refreshed
            // by a direct call rather than through the messenger.
            AllocateSignalsToMessages();

            Handle(SignalChangedInConverterMessage.Create(this));
        }

        /// <summary>
        /// Removes a signal from the output. In WheelSpeeds this is done by name and by wheel.
        /// Otherwise it is removed from every card, or, when a card is given, only from that card.
        /// </summary>
        private void Handle(CanSignalUnselectedMessage message)
        {
            if (Workflow == WorkflowConfiguration.WheelSpeeds)
            {
                HandleVehicleDbCanUnselected(message);
            }
            else
            {
                // Non Wheels behaviour - concerns the orange column only
                if (message.Model == null)
                {
                    // With no card given, the signal is removed by source name from every card,
                    // and the shared tail below then removes it from the backing list and
                    // reallocates.
                    foreach (var outputMessage in OutputMessages)
                    {
                        outputMessage.Signals.RemoveAll(m => string.Equals(m.SourceSignal.Name, message.Signal.Name));
                    }
                }
                else
                {
                    // With a card given, the signal is matched on the first space-separated word
                    // of its description. For example, a description "Speed x" matches a signal
                    // named "Speed". This path returns without reallocating.
                    var outputMessage = OutputMessages.FirstOrDefault(m => m == message.Model);

                    // Remove the selected item from the Destination Bits
                    var outputSignal = outputMessage?.Signals.FirstOrDefault(s => s.Description.Split(' ')[0] == message.Signal.Name);

                    if (outputSignal != null)
                    {
                        //Unload from card
                        outputMessage.Signals.Remove(outputSignal);
                    }

                    // The signal may not actually be on a card, so let's clean up
                    BackingCollection.Remove(outputSignal);
                    return;
                }
            }

            // Middle Column behaviour common to wheels and !wheels
            Messenger.Default.Send(GetScrollViewerPositionMessage.Create());

            // In WheelSpeeds, entries are removed by the wheel read from the signal's name, so
            // whichever signal holds that wheel goes. Otherwise entries are removed by reference
            // to the source signal.
            BackingCollection.RemoveAll(m => Workflow == WorkflowConfiguration.WheelSpeeds ?
                m.Wheel == message.Signal.Name.WheelSpeed() :
                m.SourceSignal == message.Signal);


            AllocateSignalsToMessages();

            Handle(SignalChangedInConverterMessage.Create(this));

            Messenger.Default.Send(SetScrollViewerPositionMessage.Create());
        }

        /// <summary>
        /// Reallocates on request and restores scroll positions. No position is captured here
        /// first.
        /// </summary>
        private void Handle(SignalAllocationRequestMessage message)
        {
            AllocateSignalsToMessages();
            Messenger.Default.Send(SetScrollViewerPositionMessage.Create());
        }

        /// <summary>
        /// Only requests sent by a card view model are handled.
        /// </summary>
        private void Handle(RemoveOutputMessage message)
        {
            if (!(message.Sender is OutputMessageViewModel messageViewModel))
            {
                return;
            }

            Messenger.Default.Send(GetScrollViewerPositionMessage.Create());

            //unselect each signal found in the message
            foreach (var item in messageViewModel.Signals.ToList())
            {
                // A copy of the list is iterated because each unselect removes the signal from
                // this card's Signals.
                Messenger.Default.Send(CanSignalUnselectedMessage.Create(this, messageViewModel, item.SourceSignal));
            }

            // The card is removed after its signals, and the reallocation that follows rebuilds
            // the remaining cards.
            OutputMessages.Remove(messageViewModel);

            AllocateSignalsToMessages();
            Messenger.Default.Send(SetScrollViewerPositionMessage.Create());
        }

        /// <summary>
        /// Reached synchronously from GenerateOutputExecute, with the cards whose identifier is not
        /// 0.
        /// </summary>
        private void Handle(OutputMessages message)
        {
            WriteOutputExecute(message.Messages);
        }

        /// <summary>
        /// Unloads an explorer file. When its signals are in use, the user may keep them on the
        /// cards (Yes), unselect them (No) or cancel the unload.
        /// </summary>
        private void Handle(UnloadFileMessage message)
        {
            if (!(message.Sender is FileModel fileModel))
            {
                return;
            }

            var fileSignals = fileModel.GetSignals();
            var conflicting = new List<CanFdFullSignal>();
            foreach (var canFullSignal in OutputMessages.GetSignals())
            {
                // A card signal conflicts when a file signal has the same Identifier and the same
                // name, ignoring case.
                if (fileSignals.Find(s => s.Identifier == canFullSignal.Identifier && string.Equals(s.Name, canFullSignal.Name, StringComparison.InvariantCultureIgnoreCase)) != null)
                {
                    conflicting.Add(canFullSignal);
                }
            }

            if (conflicting.Any())
            {
                var response = MessageBox.Show(Resources.SignalsInUseMessage, Resources.SignalsInUseTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (response == MessageBoxResult.Cancel)
                {
                    return;
                }

                if (response == MessageBoxResult.No)
                {
                    foreach (var canFullSignal in conflicting)
                    {
                        Messenger.Default.Send(CanSignalUnselectedMessage.Create(this, canFullSignal));
                    }
                }
            }

            // Takes the rug away from the explorer, but in the orange and green columns too.
            SignalsCollection.RemoveFile(fileModel);
            RaisePropertyChanged(() => SignalsCollection);
        }

        /// <summary>
        /// Handles sent messages from the vehicle db control
        /// </summary>
        /// <param name="message"></param>
        private void Handle(VehiclePickerMessage message)
        {
            // The editor is hidden with this class as sender, which the class's own hide handler
            // ignores, before the vehicle tree is rebuilt.
            Messenger.Default.Send(HideSignalEditorMessage.Create(this));
            ManageVehicleModel(message.Make, message.Model, message.Signals);
        }

        /// <summary>
        /// Sets validation text on the card whose Identifier or Name changed.
        /// </summary>
        private void Handle(OutputMessageValidationMessage message)
        {
            if (!(message.Sender is OutputMessageViewModel messageViewModel))
            {
                return;
            }

            if (string.Equals(message.PropertyName, nameof(OutputMessageViewModel.Identifier)))
            {
                // Other cards are compared by reference, so the card never conflicts with itself.
                messageViewModel.IdentifierValidationText = OutputMessages.Any(o => !ReferenceEquals(o, messageViewModel) &&
                    o.Identifier == messageViewModel.Identifier) ? Resources.IdentifierAlreadyInUse : string.Empty;
            }

            if (string.Equals(message.PropertyName, nameof(OutputMessageViewModel.Name)))
            {
                // A duplicate name, ignoring case, is reported first. Only then is the pending
                // text checked for being empty or not a valid C identifier.
                messageViewModel.MessageNameValidationText = OutputMessages.Any(o => !ReferenceEquals(o, messageViewModel) && string.Equals(o.Name, message.NewText, StringComparison.InvariantCultureIgnoreCase)) ? Resources.NameAlreadyInUse : string.IsNullOrEmpty(message.NewText) || !ValidationWriter.IsValidCIdentifier(message.NewText) ? Resources.MessageRequiresValidName : string.Empty;
            }
        }

        /// <summary>
        /// Cards are rebuilt because the message size depends on the outbound CAN FD mode.
        /// </summary>
        private void Handle(CanModeChangedMessage message)
        {
            AllocateSignalsToMessages();
        }

        /// <summary>
        /// Lays out the converter's current signal among the other signals of its target message
        /// and passes the bit positions, with that signal's bits highlighted, to the converter.
        /// With no current signal, the editor is hidden.
        /// </summary>
        private void Handle(SignalChangedInConverterMessage message)
        {
            var signal = BackingCollection.Find(s => s.Id == IocProvider.Instance.ConverterViewModel.CurrentId);
            if (signal == null)
            {
                Messenger.Default.Send(HideSignalEditorMessage.Create(this));
                return;
            }

            //The signal should already exist in the collection
            //but we need to overwrite any previous conversion(s) made
            var messageSignals = BackingCollection.Where(s => s.TargetMessageId == signal.TargetMessageId && s.Id != signal.Id).ToList();
            // The converter's output is stored on the backing signal itself, so the change also
            // affects later allocations.
            signal.OutputConvertedSignal = IocProvider.Instance.ConverterViewModel.OutputSignalViewModel;
            signal.IsPinned = IocProvider.Instance.ConverterViewModel.OutputSignalViewModel?.IsPinned == true;
            // Set on the signal before arranging, so the arranger handles its layout differently
            // from the other signals.
            signal.BypassSignalLayout = true;
            messageSignals.Add(signal);

            var arranger = new SignalArranger(IocProvider.Instance.OutboundBusViewModel.CanFdMode == true ? MessageSize.CanFd : MessageSize.Can);
            // Only the arranged message whose id is the signal's target message is kept.
            var arrangedMessage = arranger.ArrangeSignals(messageSignals, signal.TargetMessageId).message.Find(m => m.messageId == signal.TargetMessageId);

            foreach (var bit in arrangedMessage.bits)
            {
                // A bit is selected when its names include the converted signal's name. All other
                // bits are deselected.
                bit.IsSelected = bit.Names.Contains(signal.OutputConvertedSignal.Name);
            }

            var bitWrappers = arrangedMessage.bits.ToList();

            IocProvider.Instance.ConverterViewModel.SetBitPositions(bitWrappers);
        }

        /// <summary>
        /// Reacts to a click on a visualised bit by selecting the signal that owns it and opening
        /// it in the converter with its card's bit positions.
        /// </summary>
        private void Handle(VisualisedBitClickedMessage message)
        {
            var messageViewModel = OutputMessages.FirstOrDefault(m => m.Signals.Any(s => s.Id == message.Id));
            if (messageViewModel == null)
            {
                return;
            }

            var signal = messageViewModel.Signals.FirstOrDefault(s => s.Id == message.Id);
            if (signal == null)
            {
                return;
            }

            Messenger.Default.Send(SignalSelectedMessage.Create(this, signal.Id));
            Messenger.Default.Send(SelectionRequestMessage.Create(this, signal.SourceSignal));
            Messenger.Default.Send(ConvertSignalMessage.Create(signal, messageViewModel.SignalPositions));
        }

        /// <summary>
        /// Records the press only when it lands on a signal card whose DataContext is an output
        /// signal. Presses elsewhere leave the earlier click state unchanged.
        /// </summary>
        private void PreviewMouseButtonDownExecute(MouseButtonEventArgs e)
        {
            if (!(e.Source is Controls.OutputSignalCardControl source))
            {
                return;
            }

            if (!(source.DataContext is OutputSignalViewModel item))
            {
                return;
            }

            startPoint = e.GetPosition(null);
            clickedSignal = item;
        }

        /// <summary>
        /// Once the pointer moves past the system drag distance on either axis with the left button
        /// held, the gesture counts as a drag. Further moves are ignored until the release.
        /// </summary>
        private void PreviewMouseMoveExecute(MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || isDragging)
            {
                return;
            }

            var mousePos = e.GetPosition(null);
            var diff = startPoint - mousePos;
            isDragging = Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                         Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance;

            if (isDragging)
            {
                clickedSignal = null;
            }
        }

        /// <summary>
        /// A release after a drag only resets the drag flag. A release after a plain click selects
        /// the signal and, for unencrypted signals on a card with positions, opens it in the
        /// converter.
        /// </summary>
        private void PreviewMouseButtonUpExecute(MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;
            }
            else
            {
                if (clickedSignal != null)
                {
                    Messenger.Default.Send(SignalSelectedMessage.Create(this, clickedSignal.Id));
                    Messenger.Default.Send(SelectionRequestMessage.Create(this, clickedSignal.SourceSignal));

                    // This is blanket turned off because it conflicts with conversions that touch existing signals
                    if (clickedSignal.SourceSignal.IsEncrypted)
                    {
                        return;
                    }

                    // The card that holds the clicked signal supplies the bit positions. When it
                    // has none, or no card holds the signal, the converter is not opened.
                    var selectedMessage = OutputMessages.FirstOrDefault(m => m.Signals.Contains(clickedSignal));

                    if (selectedMessage?.SignalPositions == null)
                    {
                        return;
                    }

                    Messenger.Default.Send(ConvertSignalMessage.Create(clickedSignal, selectedMessage.SignalPositions));
                    //cleanup
                    clickedSignal = null;
                }
                else
                {
                    //cleanup
                    clickedSignal = null;
                }
            }
        }

        /// <summary>
        /// Returns the cards built for the given source message id as a snapshot list, which is why
        /// the resize loops fetch it again after each change.
        /// </summary>
        private List<OutputMessageViewModel> GetOutputMessagesFor(uint identifier)
        {
            return OutputMessages.Where(m => m.SourceMessageId == identifier).ToList();
        }
    }
}
