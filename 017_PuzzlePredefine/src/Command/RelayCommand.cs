using System;
using System.Windows.Input;

namespace Puzzle.Predefine.Command
{
    /// <summary>An ICommand that runs an action, enabled while canExecute (if given) says so.</summary>
    public class RelayCommand : ICommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>An always enabled ICommand whose action takes the command parameter as a T.</summary>
    public class RelayCommand<T> : ICommand
    {
        readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }

    /// <summary>Same as RelayCommand&lt;T&gt;, under the name part 014 uses.</summary>
    public class DelegateCommand<T> : RelayCommand<T>
    {
        public DelegateCommand(Action<T> execute) : base(execute)
        {
        }
    }
}
