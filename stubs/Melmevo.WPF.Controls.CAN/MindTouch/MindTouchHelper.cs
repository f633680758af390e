// Stand-in for Melmevo.Core.MindTouch (the maker's help site, which is not part of this build): its command shows which
// help page (content id) was asked for.
using System;
using System.Windows;
using System.Windows.Input;

namespace Melmevo.Core.MindTouch
{
    public static class MindTouchHelper
    {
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
                    MessageBox.Show($"Help page \"{parameter}\" was asked for. The help site is not part of this build.", "Help",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
    }
}
