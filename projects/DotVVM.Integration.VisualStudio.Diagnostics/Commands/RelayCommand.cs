/*
 * Wraps delegates as a WPF ICommand: Execute runs the action with the command parameter, and
 * CanExecute asks the predicate, answering true when none was given. Bound controls re-query
 * CanExecute only when RaiseCanExecuteChanged fires the event, so callers must call it whenever
 * the predicate's answer may change.
 */
using System;
using System.Windows.Input;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> executeAction;
        private readonly Func<object, bool> canExecuteFunc;

        public RelayCommand(Action executeAction, Func<bool> canExecuteFunc = null) : this(p => executeAction(), p => canExecuteFunc?.Invoke() ?? true)
        {
        }

        public RelayCommand(Action<object> executeAction, Func<object, bool> canExecuteFunc = null)
        {
            this.executeAction = executeAction;
            this.canExecuteFunc = canExecuteFunc;
        }

        public bool CanExecute(object parameter)
        {
            return canExecuteFunc?.Invoke(parameter) ?? true;
        }

        public void Execute(object parameter)
        {
            executeAction?.Invoke(parameter);
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
