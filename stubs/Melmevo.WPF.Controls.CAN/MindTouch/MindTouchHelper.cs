// Stand-in for Melmevo.Core.MindTouch (the maker's help site): its command opens the help page of a content id in the browser.
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Melmevo.Core.MindTouch
{
    public static class MindTouchHelper
    {
        private const string HelpSite = "https://help.melmevo.com/";

        public static ICommand MindTouchLaunchCommand { get; } = new LaunchCommand();

        private sealed class LaunchCommand : ICommand
        {
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return !string.IsNullOrEmpty(parameter as string);
            }

            public void Execute(object parameter)
            {
                if (CanExecute(parameter))
                {
                    Process.Start(new ProcessStartInfo(HelpSite + Uri.EscapeDataString((string)parameter)) { UseShellExecute = true });
                }
            }
        }
    }
}
