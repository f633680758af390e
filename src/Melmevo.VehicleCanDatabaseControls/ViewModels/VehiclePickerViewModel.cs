/*
 * Drives a vehicle picker. It loads a CAN package file, lists the manufacturers and models that
 * have at least one signal passing the type filters, and shows the chosen model's signals with
 * filter matches pre-ticked. Choosing a manufacturer rebuilds the model list, and choosing a model
 * rebuilds the signal list and refreshes whether Select may run. Select and Cancel both answer
 * through the default messenger with a VehiclePickerMessage. Setting a new DatabaseFilename or
 * receiving a ReloadVehicleDbMessage reloads the package.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.CanPackage;
using Melmevo.VehicleCanDatabaseControls.Classes;
using Melmevo.VehicleCanDatabaseControls.Messages;
using Melmevo.VehicleCanDatabaseControls.Properties;

namespace Melmevo.VehicleCanDatabaseControls.ViewModels
{
    public partial class VehiclePickerViewModel : ViewModelBase
    {
        private string databaseFilename;
        /// <summary>
        /// Changing any of the three filters rebuilds no list by itself. The new value takes effect
        /// at the next load, manufacturer change or model change.
        /// </summary>
        private string startsWithFilter;
        private string endsWithFilter;
        private string containsFilter;
        private bool hideNonMatchingSignals;
        private RelayCommand loadDatabaseCommand;
        private RelayCommand selectCommand;
        private RelayCommand cancelCommand;
        private Manufacturer selectedManufacturer;
        private Model selectedModel;
        private ObservableCollection<Manufacturer> manufacturers;
        private ObservableCollection<SignalAdapter> adaptedSignals;
        private PackageData packageData;
        /// <summary>
        /// Shown until a database loads, then replaced by the version label followed by
        /// FileFormatVersion.Version.
        /// </summary>
        private string vehicleDatabaseVersion = Resources.Unknown;
        public bool HideNonMatchingSignals
        {
            get
            {
                return hideNonMatchingSignals;
            }
            set
            {
                Set(nameof(HideNonMatchingSignals), ref hideNonMatchingSignals, value);
            }
        }

        public string VehicleDatabaseVersion
        {
            get
            {
                return vehicleDatabaseVersion;
            }

            private set
            {
                Set(nameof(VehicleDatabaseVersion), ref vehicleDatabaseVersion, value);
            }
        }

        public ObservableCollection<Manufacturer> Manufacturers
        {
            get => manufacturers ?? (manufacturers = new ObservableCollection<Manufacturer>());
            set => Set(nameof(Manufacturers), ref manufacturers, value);
        }

        public Manufacturer SelectedManufacturer
        {
            get => selectedManufacturer;
            set
            {
                // The field is stored first because BuildModelCollection reads
                // SelectedManufacturer.
                Set(nameof(SelectedManufacturer), ref selectedManufacturer, value);
                BuildModelCollection();
                // FilteredModels has a plain setter that raises no notice, so the change is
                // announced here by hand.
                RaisePropertyChanged(nameof(FilteredModels));
            }
        }

        public Model SelectedModel
        {
            get => selectedModel;
            set
            {
                // Select's enabled state depends only on SelectedModel being non-null, so it is
                // refreshed after every change.
                Set(nameof(SelectedModel), ref selectedModel, value);
                BuildSignalCollection();
                SelectCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<Model> FilteredModels { get; set; }

        public ObservableCollection<SignalAdapter> AdaptedSignals
        {
            get => adaptedSignals ?? (adaptedSignals = new ObservableCollection<SignalAdapter>());
            set => Set(nameof(AdaptedSignals), ref adaptedSignals, value);
        }

        public string DatabaseFilename
        {
            get
            {
                if (string.IsNullOrEmpty(databaseFilename))
                {
                    // With no name set, the getter falls back to the package file under the common
                    // application-data folder, so it never returns an empty string.
                    databaseFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "Vehicle Ecu Database2",
                        "package.ENC.CAN");
                }

                return databaseFilename;
            }
            set
            {
                // The name is lower-cased before it is stored. The load runs only when the stored
                // value actually changed and the file exists. A null value throws at
                // ToLowerInvariant.
                if (Set(nameof(DatabaseFilename), ref databaseFilename, value.ToLowerInvariant()))
                {
                    if (LoadDatabaseCommand.CanExecute(null))
                    {
                        LoadDatabaseCommand.Execute(null);
                    }
                }
            }
        }

        public string StartsWithFilter
        {
            get => startsWithFilter;
            set => Set(nameof(StartsWithFilter), ref startsWithFilter, value);
        }

        public string ContainsFilter
        {
            get => containsFilter;
            set => Set(nameof(ContainsFilter), ref containsFilter, value);
        }

        public string EndsWithFilter
        {
            get => endsWithFilter;
            set => Set(nameof(EndsWithFilter), ref endsWithFilter, value);
        }

        public RelayCommand LoadDatabaseCommand
        {
            get
            {
                if (loadDatabaseCommand == null)
                {
                    loadDatabaseCommand = new RelayCommand(LoadDatabaseCommandExecute, LoadDatabaseCommandCanExecute);
                }

                return loadDatabaseCommand;
            }
        }

        public RelayCommand SelectCommand
        {
            get
            {
                if (selectCommand == null)
                {
                    selectCommand = new RelayCommand(SelectCommandExecute, SelectCommandCanExecute);
                }

                return selectCommand;
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand(CancelCommandExecute, CancelCommandCanExecute);
                }

                return cancelCommand;
            }
        }

        private bool LoadDatabaseCommandCanExecute()
        {
            // Loading is allowed only when the file exists on disk at the moment of the check.
            return (!string.IsNullOrEmpty(DatabaseFilename)) && File.Exists(DatabaseFilename);
        }

        private void LoadDatabaseCommandExecute()
        {
            // Replaces packageData wholesale, and any exception from the loader reaches the
            // caller.
            packageData = CANPackage.Load(DatabaseFilename);
            // For example, FileFormatVersion 3 and Version 12 give the label followed by "3.12".
            VehicleDatabaseVersion = $"{Resources.VehicleDbVersion} {packageData.FileFormatVersion}.{packageData.Version}";
            // A manufacturer is kept only if some model has a signal passing the filter. The
            // current manufacturer and model selections are not reset here.
            Manufacturers = new ObservableCollection<Manufacturer>(packageData.Manufacturers.Where(m => m.Models.Any(o => o.Signals.Any(SatisfiesSignalFilter))));
        }

        private bool SelectCommandCanExecute()
        {
            return SelectedModel != null;
        }

        private void SelectCommandExecute()
        {
            // Only ticked entries are sent, unwrapped back to their original Signal objects, in
            // list order.
            Messenger.Default.Send(VehiclePickerMessage.Create(this, SelectedManufacturer, SelectedModel, AdaptedSignals.Where(s => s.IsSelected)
                .Select(s => s.SourceSignal()).ToList()));
        }

        private bool CancelCommandCanExecute()
        {
            return true;
        }

        private void CancelCommandExecute()
        {
            // An all-null payload tells the receiver the picker closed without a choice.
            Messenger.Default.Send(VehiclePickerMessage.Create(this, null, null, null));
        }

        /// <summary>
        /// Filters combine with OR: a signal passes if its Type meets any non-empty filter. For
        /// example, StartsWith "Eng" with EndsWith "Rpm" accepts both "EngTemp" and "WheelRpm".
        /// Matching is case-sensitive.
        /// </summary>
        private bool SatisfiesSignalFilter(Signal signal)
        {
            if ((!string.IsNullOrEmpty(StartsWithFilter)) && signal.Type.StartsWith(StartsWithFilter))
            {
                return true;
            }

            if ((!string.IsNullOrEmpty(ContainsFilter)) && signal.Type.Contains(ContainsFilter))
            {
                return true;
            }

            if ((!string.IsNullOrEmpty(EndsWithFilter)) && signal.Type.EndsWith(EndsWithFilter))
            {
                return true;
            }

            // Reached only when no set filter matched; this passes the signal only if no filter
            // was set at all.
            if (string.IsNullOrEmpty(StartsWithFilter) && string.IsNullOrEmpty(ContainsFilter) && string.IsNullOrEmpty(EndsWithFilter))
            {
                return true;
            }

            return false;
        }

        private void BuildModelCollection()
        {
            // No manufacturer yields an empty collection rather than null, so bindings always get
            // a list.
            FilteredModels = SelectedManufacturer != null
                ? new ObservableCollection<Model>(SelectedManufacturer.Models.Where(m => m.Signals.Any(SatisfiesSignalFilter)))
                : new ObservableCollection<Model>();
        }

        private void BuildSignalCollection()
        {
            // With HideNonMatchingSignals off, every signal of the model is listed and only
            // matches start ticked. With it on, only matches are listed, and all of them start
            // ticked.
            AdaptedSignals = SelectedModel != null
                ? new ObservableCollection<SignalAdapter>(SelectedModel.Signals.Where(s => (!HideNonMatchingSignals) || SatisfiesSignalFilter(s))
                    .Select(s => SignalAdapter.Create(s, SatisfiesSignalFilter(s))))
                : new ObservableCollection<SignalAdapter>();
        }

        private void Handle(ReloadVehicleDbMessage message)
        {
            // Uses the same guard as the command, so a reload request is ignored when the file is
            // missing.
            if (LoadDatabaseCommandCanExecute())
            {
                LoadDatabaseCommandExecute();
            }
        }

        public VehiclePickerViewModel()
        {
            // The Handle overload whose parameter matches each message type is the one registered.
            Messenger.Default.Register<QueryVehicleDbVersionMessage>(this, Handle);
            Messenger.Default.Register<ReloadVehicleDbMessage>(this, Handle);
        }
    }
}
