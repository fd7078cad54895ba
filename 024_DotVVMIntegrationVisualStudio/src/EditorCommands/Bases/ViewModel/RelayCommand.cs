/*
 * Adapts delegates to WPF's ICommand: Execute runs the supplied action, CanExecute asks the
 * optional predicate, and WPF asks again whenever CommandManager suggests a requery.
 */
using System;
using System.Windows.Input;
using System.Windows;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel
{
    public class RelayCommand : ICommand
    {
        private Action<object> execute;
        private Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to the global RequerySuggested event, so bound controls
            // re-check CanExecute after input; this class has no method of its own to raise the
            // event.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
