/*
 * Implements the threading service on the Visual Studio JoinableTaskFactory. It offers blocking
 * and fire-and-forget runs, thread-pool work through Task.Run, and switches between the UI thread
 * and the background. ExecuteOnMainThreadAsync and RunBlockingOnMainThread build on the switch
 * methods to run an action on the UI thread.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;
using Task = System.Threading.Tasks.Task;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IThreadingService))]
    public class VsThreadingService : IThreadingService
    {
        public void RunBlocking(Func<Task> asyncAction)
        {
            // Run blocks the caller until the task completes, while letting work queued for the
            // main thread proceed.
            ThreadHelper.JoinableTaskFactory.Run(asyncAction);
        }

        public TResult RunBlocking<TResult>(Func<Task<TResult>> asyncAction)
        {
            return ThreadHelper.JoinableTaskFactory.Run(asyncAction);
        }

        public void RunNonBlocking(Func<Task> asyncAction)
        {
            // The returned JoinableTask is discarded, so callers cannot await the action or
            // observe its exceptions.
            ThreadHelper.JoinableTaskFactory.RunAsync(asyncAction);
        }

        public Task RunComputationAsync(Func<Task> asyncAction, CancellationToken cancellationToken)
        {
            return Task.Run(asyncAction, cancellationToken);
        }

        public Task RunComputationAsync(Action action, CancellationToken cancellationToken)
        {
            return Task.Run(action, cancellationToken);
        }

        public JoinableTaskFactory.MainThreadAwaitable SwitchToUiThreadAsync()
        {
            return ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        }

        /// <summary>
        /// Awaiting the returned default scheduler, through the threading library's awaiter,
        /// resumes the continuation on the thread pool.
        /// </summary>
        public TaskScheduler SwitchToBackgroundAsync()
        {
            return TaskScheduler.Default;
        }

        public void AssertUiThread()
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(AssertUiThread));
        }

        public async Task ExecuteOnMainThreadAsync(Func<Task> mainThreadAction)
        {
            // The method returns to the background only when the call started off the main thread.
            // A caller already on the UI thread stays there.
            if (!ThreadHelper.JoinableTaskContext.IsOnMainThread)
            {
                await SwitchToUiThreadAsync();

                await mainThreadAction();

                await SwitchToBackgroundAsync();
            }
            else
            {
                await mainThreadAction();
            }
        }

        public void RunBlockingOnMainThread(Func<Task> asyncAction)
        {
            // The outer Run blocks the caller while the inner call moves to the UI thread to run
            // the action.
            RunBlocking(async () =>
            {
                await ExecuteOnMainThreadAsync(asyncAction);
            });
        }
    }
}
