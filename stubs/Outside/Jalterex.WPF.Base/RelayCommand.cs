// Stand-in for Jalterex.WPF.Base.RelayCommand (outside code): an ICommand that calls a delegate.
using System;
using System.Windows.Input;

namespace Jalterex.WPF.Base
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => parameter is T || parameter == null;

        public void Execute(object parameter) => _execute(parameter is T value ? value : default);
    }
}
