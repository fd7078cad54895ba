/*
 * Maps the analysis code's threading needs onto Visual Studio's JoinableTaskFactory: blocking
 * runs, fire-and-forget runs, thread-pool work, and switches between the UI thread and the
 * background. ExecuteOnMainThreadAsync and RunBlockingOnMainThread build on the switching methods,
 * so main-thread work can be asked for from any thread.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{

    [Export(typeof(IThreadingService))]
    public class VsThreadingService : IThreadingService
    {

        public void RunBlocking(Func<Task> asyncAction)
        {
            ThreadHelper.JoinableTaskFactory.Run(asyncAction);
        }

        public TResult RunBlocking<TResult>(Func<Task<TResult>> asyncAction)
        {
            return ThreadHelper.JoinableTaskFactory.Run(asyncAction);
        }

        public void RunNonBlocking(Func<Task> asyncAction)
        {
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

        public Microsoft.VisualStudio.Threading.JoinableTaskFactory.MainThreadAwaitable SwitchToUiThreadAsync()
        {
            return ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        }

        public TaskScheduler SwitchToBackgroundAsync()
        {
            // Returns the default thread-pool scheduler. Awaiting it relies on the TaskScheduler
            // awaiter from Microsoft.VisualStudio.Threading to resume on a pool thread.
            return TaskScheduler.Default;
        }

        public void AssertUiThread()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
        }

        public async Task ExecuteOnMainThreadAsync(Func<Task> mainThreadAction)
        {
            // When already on the main thread, the action runs in place and the caller stays
            // there; the switch back to the background is skipped.
            if (ThreadHelper.JoinableTaskContext.IsOnMainThread)
            {
                await mainThreadAction();
                return;
            }
            await SwitchToUiThreadAsync();
            await mainThreadAction();
            // Moves the rest of the method back to a pool thread, so the caller resumes off the UI
            // thread.
            await SwitchToBackgroundAsync();
        }

        public void RunBlockingOnMainThread(Func<Task> asyncAction)
        {
            RunBlocking(async () => await ExecuteOnMainThreadAsync(asyncAction));
        }
    }
}
