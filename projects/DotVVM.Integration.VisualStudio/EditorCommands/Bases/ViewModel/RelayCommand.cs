/*
 * Implements an ICommand that runs a synchronous delegate, with an optional predicate that decides
 * whether it may run.
 */
using System;
using System.Windows.Input;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel
{
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// CanExecuteChanged is routed to CommandManager.RequerySuggested, so WPF re-queries this
        /// command along with all others.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        private Action<object> execute;
        private Func<object, bool> canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// When no predicate was supplied, the command can always execute.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);
    }
}
