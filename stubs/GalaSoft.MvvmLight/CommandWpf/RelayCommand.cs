// Stand-in for MVVM Light's WPF RelayCommand<T> (GalaSoft.MvvmLight.CommandWpf): the same command as GalaSoft.MvvmLight.Command's.
using System;

namespace GalaSoft.MvvmLight.CommandWpf
{
    public class RelayCommand<T> : GalaSoft.MvvmLight.Command.RelayCommand<T>
    {
        public RelayCommand(Action<T> execute) : base(execute)
        {
        }
    }
}
