using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/visualstudio/extensibility/managed-threading-best-practices?view=vs-2019
    /// </summary>
    public interface IThreadingService
    {
        /// <summary>
        /// Asynchronously executes the provided action on the main thread.
        /// </summary>   
        Task ExecuteOnMainThreadAsync(Func<Task> mainThreadAction);
        /// <summary>
        /// Runs asynchronous action and blocks current thread until the end of the action.
        /// </summary>
        /// <param name="asyncAction">Action to run.</param>
        void RunBlocking(Func<Task> asyncAction);
        /// <summary>
        /// Runs asynchronous action that expects result and block current thread until the it's completed.
        /// </summary>
        /// <typeparam name="TResult">Expected type result</typeparam>
        /// <param name="asyncAction">Action to run.</param>
        /// <returns>TResult</returns>
        TResult RunBlocking<TResult>(Func<Task<TResult>> asyncAction);
        /// <summary>
        /// Runs asynchronous action and blocks current thread until the end of the action. 
        /// Automatically continue on the UI thread after the execution.
        /// </summary>
        /// <param name="asyncAction">Action to run.</param>

        void RunBlockingOnMainThread(Func<Task> asyncAction);
        /// <summary>
        /// Runs asynchronous action as a fire and forget.
        /// </summary>
        /// <param name="action">Action to run</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task</returns>
        Task RunComputationAsync(Action action, CancellationToken cancellationToken);
        /// <summary>
        /// Runs asynchronous action as a fire and forget.
        /// </summary>
        /// <param name="asyncAction">Action to run</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task</returns>
        Task RunComputationAsync(Func<Task> asyncAction, CancellationToken cancellationToken);
        /// <summary>
        /// Runs asynchronous action as a fire and forget.
        /// </summary>
        /// <param name="asyncAction">Action to run.</param>
        void RunNonBlocking(Func<Task> asyncAction);
        /// <summary>
        /// Asserts if we are on the UI thread.
        /// </summary>
        void AssertUiThread();
        /// <summary>
        /// Switches  to UI thread and continue. Don't forget to use await.
        /// </summary>
        JoinableTaskFactory.MainThreadAwaitable SwitchToUiThreadAsync();

        /// <summary>
        /// Switches to background thread and continue. 
        /// </summary>
        /// <returns>IN THIS CASE TaskScheduler!</returns>
        TaskScheduler SwitchToBackgroundAsync();
    }
}
