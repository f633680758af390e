/*
 * Holds the application's shared view models and services, registering each type with MVVM Light's
 * SimpleIoc default container and handing out the instances it resolves. Resolving without a key
 * returns one shared instance per type. The two bus configurations are resolved under the keys
 * "inbound" and "outbound" to get separate objects of the same type, which are cached in fields on
 * first use. SetModels copies a loaded configuration into these live instances, relinks output
 * signals to the explorer's signals and then rebuilds message allocation.
 */
using CanGatewaySetup.Enums;
using CanGatewaySetup.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Melmevo.VehicleCanDatabaseControls.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CanGatewaySetup.Classes
{
    public sealed class IocProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first read of Instance; because the constructor is public, further instances
        /// can exist, and all of them share the one SimpleIoc.Default container.
        /// </summary>
        private static IocProvider instance;
        private BusConfigCanFdViewModel outboundBusViewModel;
        private BusConfigCanFdViewModel inboundBusViewModel;
        private MainWindowViewModel mainViewModel;

        public static IocProvider Instance
        {
            get { return instance ?? (instance = new IocProvider()); }
        }

        /// <summary>
        /// Types are registered before any property resolves from the container, because
        /// GetInstance needs a registration for the requested type.
        /// </summary>
        public IocProvider()
        {
            RegisterTypes();

            // ensure an instance is created
            _ = ConfigurationSerialization;
            _ = SerialViewModel;
        }

        /// <summary>
        /// IOutputContentCreation is bound to OutputContentCreationV2, so OutputCreator yields that
        /// implementation.
        /// </summary>
        private static void RegisterTypes()
        {
            SimpleIoc.Default.Register<MainWindowViewModel>();
            SimpleIoc.Default.Register<DbcFileHandler>();
            SimpleIoc.Default.Register<FdDbcFileHandler>();
            SimpleIoc.Default.Register<BusConfigCanFdViewModel>();
            SimpleIoc.Default.Register<VehiclePickerViewModel>();
            SimpleIoc.Default.Register<SerialConfigViewModel>();
            SimpleIoc.Default.Register<IOutputContentCreation, OutputContentCreationV2>();
            SimpleIoc.Default.Register<SignalConverterViewModel>();
            SimpleIoc.Default.Register<ConfigurationSerialization>();
            SimpleIoc.Default.Register<StartBitService>();
        }

        public MainWindowViewModel MainViewModel
        {
            // The field keeps the first resolved instance; filling it here bypasses SetField, so
            // no PropertyChanged is raised.
            get { return mainViewModel ?? (mainViewModel = SimpleIoc.Default.GetInstance<MainWindowViewModel>()); }
            private set { SetField(ref mainViewModel, value); }
        }

        [Obsolete]
        public DbcFileHandler DbcHandler => SimpleIoc.Default.GetInstance<DbcFileHandler>();

        public FdDbcFileHandler FdDbcHandler => SimpleIoc.Default.GetInstance<FdDbcFileHandler>();

        public ConfigurationSerialization ConfigurationSerialization => SimpleIoc.Default.GetInstance<ConfigurationSerialization>();

        public BusConfigCanFdViewModel OutboundBusViewModel
        {
            get
            {
                if (outboundBusViewModel == null)
                {
                    // On first use the outbound bus has CanFdMode cleared to null, which
                    // StartBitRule treats as standard CAN (maximum start bit 63) until a value is
                    // set.
                    outboundBusViewModel = SimpleIoc.Default.GetInstance<BusConfigCanFdViewModel>("outbound");
                    outboundBusViewModel.CanFdMode = null;
                    outboundBusViewModel.Title = Properties.Resources.OutboundBusTitle;
                }

                return outboundBusViewModel;
            }

            private set { SetField(ref outboundBusViewModel, value); }
        }

        public BusConfigCanFdViewModel InboundBusViewModel
        {
            get
            {
                if (inboundBusViewModel == null)
                {
                    // Unlike the outbound bus, CanFdMode is left as the view model creates it.
                    inboundBusViewModel = SimpleIoc.Default.GetInstance<BusConfigCanFdViewModel>("inbound");
                    inboundBusViewModel.Title = Properties.Resources.InboundBusTitle;
                }

                return inboundBusViewModel;
            }

            private set { SetField(ref inboundBusViewModel, value); }
        }

        public VehiclePickerViewModel VehicleViewModel => SimpleIoc.Default.GetInstance<VehiclePickerViewModel>();

        public SerialConfigViewModel SerialViewModel => SimpleIoc.Default.GetInstance<SerialConfigViewModel>();

        internal IOutputContentCreation OutputCreator => SimpleIoc.Default.GetInstance<IOutputContentCreation>();

        public SignalConverterViewModel ConverterViewModel => SimpleIoc.Default.GetInstance<SignalConverterViewModel>();

        internal StartBitService StartBitService => SimpleIoc.Default.GetInstance<StartBitService>();

        /// <summary>
        /// Copies values onto the held instances rather than replacing them, so anything already
        /// holding MainViewModel or either bus view model sees the loaded values.
        /// </summary>
        internal void SetModels(MainWindowViewModel mainWindowViewModel, BusConfigCanFdViewModel inboundBusConfigCanFdViewModel, BusConfigCanFdViewModel outboundBusConfigCanFdViewModel)
        {
            MainViewModel.Workflow = mainWindowViewModel.Workflow;
            MainViewModel.SignalsCollection = mainWindowViewModel.SignalsCollection;
            MainViewModel.BackingCollection = mainWindowViewModel.BackingCollection;
            MainViewModel.OutputMessages = mainWindowViewModel.OutputMessages;

            // The inbound model's Setup flag is set before either bus is copied and is cleared
            // only after the outbound copies as well.
            InboundBusViewModel.Setup = true;
            InboundBusViewModel.CanFdMode = inboundBusConfigCanFdViewModel.CanFdMode;
            InboundBusViewModel.SelectedBusRate = inboundBusConfigCanFdViewModel.SelectedBusRate;
            InboundBusViewModel.SelectedDataRate = inboundBusConfigCanFdViewModel.SelectedDataRate;
            InboundBusViewModel.Termination = inboundBusConfigCanFdViewModel.Termination;
            InboundBusViewModel.Acknowledgement = inboundBusConfigCanFdViewModel.Acknowledgement;

            OutboundBusViewModel.CanFdMode = outboundBusConfigCanFdViewModel.CanFdMode;
            OutboundBusViewModel.SelectedBusRate = outboundBusConfigCanFdViewModel.SelectedBusRate;
            OutboundBusViewModel.SelectedDataRate = outboundBusConfigCanFdViewModel.SelectedDataRate;
            OutboundBusViewModel.Termination = outboundBusConfigCanFdViewModel.Termination;
            OutboundBusViewModel.Acknowledgement = outboundBusConfigCanFdViewModel.Acknowledgement;

            InboundBusViewModel.Setup = false;

            // The saved output signals refer to the explorer's signals, and the board is laid out from them
            List<CanFdFullSignal> explorerSignals = MainViewModel.SignalsCollection.GetFileModels().SelectMany(f => f.GetSignals()).ToList();
            // SignalsCollection was assigned above, so the lookup uses the loaded explorer files.
            // The first signal with the same Identifier and an ordinally equal Name wins, and an
            // output signal with no match keeps its saved source.
            foreach (OutputSignalViewModel outputSignal in MainViewModel.BackingCollection)
            {
                outputSignal.SourceSignal = explorerSignals.Find(s => s.Identifier == outputSignal.SourceSignal.Identifier &&
                    string.Equals(s.Name, outputSignal.SourceSignal.Name)) ?? outputSignal.SourceSignal;
            }

            // Runs after relinking so that allocation and the JSON refresh see the explorer's
            // signal objects.
            MainViewModel.AllocateSignalsToMessages();
            MainViewModel.JsonRefresh();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false and raises nothing when the value is unchanged under the type's
            // default equality; otherwise it stores the value and notifies with the caller's
            // property name.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
