/*
 * Implements an ICommand whose action returns a Task and is started through the threading service.
 * While that task runs, CanExecute reports false, so bound controls stay disabled until it
 * finishes. The isExecuting flag is shared between CanExecute and the running action. Every access
 * to it is locked on gate.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DotVVM.Integration.VisualStudio.ProjectSystem;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel
{
    public class AsyncRelayCommand : ICommand
    {
        /// <summary>
        /// Hooks into WPF's CommandManager. Handlers are notified whenever WPF re-queries command
        /// state, not only when this command changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        private readonly object gate = new object();
        private readonly IThreadingService threadingService;
        private readonly Func<object, Task> execute;
        private readonly Func<object, bool> canExecute;
        /// <summary>
        /// Set to true while the action is running. It is read and written only under the gate
        /// lock.
        /// </summary>
        private bool isExecuting;

        public AsyncRelayCommand(IThreadingService threadingService, Func<object, Task> execute, Func<object, bool> canExecute = null)
        {
            this.threadingService = threadingService;
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            lock (gate)
            {
                // Returns false while an execution is in progress, regardless of what canExecute
                // would say. A null canExecute counts as always allowed.
                return !isExecuting && (canExecute == null || canExecute(parameter));
            }
        }

        public void Execute(object parameter)
        {
            threadingService.RunNonBlocking(async () =>
            {
                lock (gate)
                {
                    // The flag is set inside the delegate passed to RunNonBlocking, not before
                    // that call.
                    isExecuting = true;
                }

                try
                {
                    await execute(parameter);
                }
                finally
                {
                    // The finally block clears the flag even when the action throws, so the
                    // command cannot stay disabled.
                    lock (gate)
                    {
                        isExecuting = false;
                        // Asks WPF to call CanExecute again, so that controls re-enable once the
                        // flag is false.
                        FireCanExecuteChanged();
                    }
                }
            });
        }

        private void FireCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
