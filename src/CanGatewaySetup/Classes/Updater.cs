/*
 * Runs the update check, either automatically at startup or when the user asks from the UI.
 * Automatic checks are skipped when the stored setting disables them. With internet access, it
 * first has Messenger recipients report the vehicle database version so that database can be
 * updated and reloaded, then queries application updates. An up-to-date or failed result shows a
 * dialog only for user-started checks, while available updates always open the installer dialog.
 * Both paths save any change to the automatic-check setting, run the caller's action and
 * reactivate the owner window.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using CanGatewaySetup.Properties;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.Core.Updater;
using Melmevo.VehicleCanDatabaseControls.Messages;
using Melmevo.WPF.Controls;
using static Melmevo.Core.Updater.CheckForUpdates;
using Action = System.Action;

namespace CanGatewaySetup.Classes
{
    internal sealed class Updater
    {
        private readonly Window owningWindow;
        private readonly bool calledViaUi;
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// Stored by GetUpdates and run once, when the check completes.
        /// </summary>
        private Action postUpdateAction;

        private void OnUpdateCheckDone()
        {
            postUpdateAction?.Invoke();

            // The owner is activated on the dispatcher because this may run off the UI thread.
            dispatcher.Invoke(() => owningWindow?.Activate());
        }

        public Updater(Window window, bool calledByUser = false)
        {
            owningWindow = window;
            calledViaUi = calledByUser;
            // Falls back to the current thread's dispatcher when no application dispatcher exists.
            dispatcher = Application.Current.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        public async void GetUpdates(Action action = null)
        {
            bool checkForUpdatesSetting = Settings.Default.CheckForUpdatesAutomatically;
			
			// do not perform auto updates if not required
            if (!calledViaUi && !checkForUpdatesSetting)
                return;

            postUpdateAction = action;

            // Placeholder result with all parts null, passed to the up-to-date dialog when there
            // is no internet.
            var result = new Result(null, null, null);

            var hasInternet = Network.InternetAvailable();

            if (hasInternet)
            {
                _ = IocProvider.Instance.VehicleViewModel.VehicleDatabaseVersion;

                var msg = QueryVehicleDbVersionMessage.Create(this);

                // Messenger.Default.Send delivers synchronously, so msg holds the recipients' file
                // format, version and folder when the next line reads it.
                Messenger.Default.Send(msg);

                await CheckForUpdates.VehicleEcuDatabase(msg.FileFormat, msg.Version, msg.Folder);

                // Tells listeners to reload the vehicle database after the update attempt.
                Messenger.Default.Send(ReloadVehicleDbMessage.Create(this));
            }

            // query for vdbu
            if (hasInternet)
            {
                var checkForUpdates = new CheckForUpdates(Product.RsSdk, 
                    Assembly.GetEntryAssembly(), (string)Application.Current.Resources["Title"]);

                result = await checkForUpdates.GetAsync();
            }
            
            // if update failed or stated no update needed, just report back
            if (!hasInternet || result.HasError || result.NothingToDo)
            {
                if (calledViaUi)
                {
                    dispatcher.Invoke(() =>
                    {
                        var uptoDateWindow = new UpdaterWindow(result)
                        {
                            UpToDate = true,
                            CheckForUpdatesAutomatically = checkForUpdatesSetting,
                            UpdatesPreChecked = true,
                            Owner = owningWindow
                        };

                        uptoDateWindow.ShowDialog();

                        // The user may change the checkbox in the dialog, so its value is read
                        // back and saved.
                        checkForUpdatesSetting = uptoDateWindow.CheckForUpdatesAutomatically;

                        PersistUpdateSetting(checkForUpdatesSetting);
                    });
                }

                OnUpdateCheckDone();
            }
            else
                ProcessUpdates(result);
        }

        private void PersistUpdateSetting(bool setting)
        {
            // Writes and saves settings only when the value actually changed.
            if (Settings.Default.CheckForUpdatesAutomatically != setting)
            {
                Settings.Default.CheckForUpdatesAutomatically = setting;

                Settings.Default.Save();
            }
        }

        private void ProcessUpdates(Result updatesResult)
        {
            dispatcher.Invoke(() =>
            {
                // Built only from the update-result parts; the dialog owns installation and may
                // shut down the app.
                var window = new UpdaterWindow(updatesResult.AppAndPlugins, updatesResult.Settings, updatesResult.HelpPages)
                {
                    AutomaticShutDown = true,
                    DisplayCurrentVersionRevision = false,
                    DontShutDownAfterInstall = false,
                    Owner = owningWindow,
                    UpdatesPreChecked = true, 
                    CheckForUpdatesAutomatically = Settings.Default.CheckForUpdatesAutomatically
                };

                window.ShowDialog();

                PersistUpdateSetting(window.CheckForUpdatesAutomatically);

                OnUpdateCheckDone();
            });
        }
    }
}
