/*
 * Configures logging of unhandled exceptions when the WPF application is constructed, and at
 * startup reads command-line arguments to preload a workflow with a DBC or configuration file.
 * Each argument is matched by prefix. The workflow name must match a WorkflowConfiguration member,
 * and a file path is kept only if its extension fits and the file exists. Without a valid workflow
 * nothing is loaded. Otherwise the main view model receives the DBC file first and then the
 * configuration file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using CanGatewaySetup.Classes;
using CanGatewaySetup.Enums;
using Melmevo.Utilities;

namespace CanGatewaySetup
{
    internal partial class App : Application
    {
        public App()
        {
            // Hooking the app domain catches unhandled exceptions from any thread, not only the UI
            // dispatcher.
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;
            RLLogger.GetLogger().AddProvider(new ExceptionSerialization());
            RLLogger.GetLogger().Initialize(Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location), true, 100, false);
            RLLogger.GetLogger().LogUnhandledExceptions();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so it is cast before logging.
            this.LogException(e.ExceptionObject as Exception);
        }

        private void LogException(Exception e)
        {
            // Only the innermost exception's message and stack trace are logged, and outer wrapper
            // exceptions are dropped.
            RLLogger.GetLogger().LogMessage(e.GetBaseException().Message + Environment.NewLine + e.GetBaseException().StackTrace);
        }

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            if (!e.Args.Any())
            {
                return;
            }

            var workflow = string.Empty;
            var dbcFile = string.Empty;
            var configFile = string.Empty;
            // A later valid argument of the same kind overwrites an earlier one, while an invalid
            // one leaves the earlier value in place.
            foreach (var arg in e.Args)
            {
                if (arg.StartsWith("-workflow=", StringComparison.InvariantCultureIgnoreCase))
                {
                    var workflowName = arg.Substring("-workflow=".Length);
                    // The parsed value is discarded, and the original string is stored as typed.
                    if (Enum.TryParse<WorkflowConfiguration>(workflowName, true, out _))
                    {
                        workflow = workflowName;
                    }
                }

                if (arg.StartsWith("-sourcedbc=", StringComparison.InvariantCultureIgnoreCase))
                {
                    var dbc = arg.Substring("-sourcedbc=".Length);
                    // For example, "-sourcedbc=net.dbc" is kept only if that file exists.
                    if (string.Equals(Path.GetExtension(dbc), ".dbc", StringComparison.InvariantCultureIgnoreCase) &&
                        File.Exists(dbc))
                    {
                        dbcFile = dbc;
                    }
                }

                if (arg.StartsWith("-sourceconfig=", StringComparison.CurrentCultureIgnoreCase))
                {
                    var config = arg.Substring("-sourceconfig=".Length);
                    if (string.Equals(Path.GetExtension(config), ".cgsc", StringComparison.InvariantCultureIgnoreCase) &&
                        File.Exists(config))
                    {
                        configFile = config;
                    }
                }
            }

            // File arguments are ignored when no valid workflow was given.
            if (string.IsNullOrEmpty(workflow))
            {
                return;
            }

            if (!string.IsNullOrEmpty(dbcFile))
            {
                IocProvider.Instance.MainViewModel.StartupDbc(workflow, dbcFile);
            }

            if (!string.IsNullOrEmpty(configFile))
            {
                IocProvider.Instance.MainViewModel.StartupConfig(workflow, configFile);
            }
        }
    }
}
