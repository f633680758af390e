// Stand-in for Melmevo's UpdaterWindow (Melmevo.WPF.Controls): a plain window showing the result of an update check
// and the automatic check setting. It installs nothing: the stand-in update check finds no downloads.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core.Updater;

namespace Melmevo.WPF.Controls
{
    public class UpdaterWindow : Window
    {
        private readonly CheckBox automaticCheckBox = new CheckBox { Content = "Check for updates automatically", Margin = new Thickness(0, 10, 10, 0) };
        private readonly TextBlock versionText = new TextBlock { Margin = new Thickness(0, 0, 0, 10) };
        private readonly TextBlock statusText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private readonly string error;
        private readonly (string Heading, IReadOnlyList<string> Names)[] updates;

        public UpdaterWindow(Result result) : this(result.AppAndPlugins, result.Settings, result.HelpPages)
        {
            error = result.Error;
        }

        public UpdaterWindow(IReadOnlyList<string> appAndPlugins, IReadOnlyList<string> settings, IReadOnlyList<string> helpPages)
        {
            updates = new[] { ("Application and plug-ins", appAndPlugins), ("Settings", settings), ("Help pages", helpPages) };

            Title = "Check for updates";
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 350;
            MaxWidth = 600;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var closeButton = new Button { Content = "Close", IsDefault = true, IsCancel = true, MinWidth = 75, Margin = new Thickness(0, 10, 0, 0) };
            closeButton.Click += (s, e) => Close();
            var buttons = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Right);
            buttons.Children.Add(closeButton);
            buttons.Children.Add(automaticCheckBox);

            var panel = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(versionText, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(versionText);
            panel.Children.Add(buttons);
            panel.Children.Add(statusText);
            Content = panel;

            Loaded += (s, e) => ShowResult();
        }

        public bool UpToDate { get; set; }

        public bool CheckForUpdatesAutomatically
        {
            get => automaticCheckBox.IsChecked == true;
            set => automaticCheckBox.IsChecked = value;
        }

        public bool DisplayCurrentVersionRevision { get; set; } = true;

        // Install options of the maker's window, kept for the callers: the stand-in installs nothing.
        public bool UpdatesPreChecked { get; set; }

        public bool AutomaticShutDown { get; set; }

        public bool DontShutDownAfterInstall { get; set; }

        private void ShowResult()
        {
            var version = Assembly.GetEntryAssembly()?.GetName().Version;
            versionText.Text = $"Current version: {(DisplayCurrentVersionRevision ? version?.ToString() : version?.ToString(3))}";

            if (error != null)
            {
                statusText.Text = error;
                return;
            }
            var found = updates.Where(u => u.Names.Any()).ToList();
            if (UpToDate || !found.Any())
            {
                statusText.Text = "This program is up to date.";
                return;
            }
            var text = new StringBuilder("Updates are available:");
            foreach (var (heading, names) in found)
            {
                text.AppendLine().Append(heading).Append(':');
                foreach (var name in names)
                {
                    text.AppendLine().Append("    ").Append(name);
                }
            }
            statusText.Text = text.ToString();
        }
    }
}
