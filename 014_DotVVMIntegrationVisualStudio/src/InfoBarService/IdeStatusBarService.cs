/*
 * Writes text and progress to the IDE status bar, switching to the UI thread and fetching the
 * status bar service on each call. ShowProgressWithMessageAsync starts a progress display and
 * returns an UpdateProgressMessageInfo whose callbacks hold the status bar and the progress
 * cookie. Callers push values through UpdateProcessAsync or IncreaseByAsync. Reaching the maximum
 * clears the progress and raises ProgressFinished.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    [Export]
    public class IdeStatusBarService
    {
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public IdeStatusBarService(IThreadingService threadingService)
        {
            this.threadingService = threadingService;
        }

        public async Task ShowMessageAsync(string message)
        {
            await threadingService.SwitchToUiThreadAsync();
            var globalService = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsStatusbar));
            var statusBar = globalService as IVsStatusbar;
            
            // Clears any earlier text before the new message is set.
            statusBar.Clear();
            statusBar.SetText(message);
        }

        public async Task<UpdateProgressMessageInfo> ShowProgressWithMessageAsync(string message, uint startProgress = 0, uint maxValue = 100)
        {
            await threadingService.SwitchToUiThreadAsync();
            var globalService = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsStatusbar));
            var vsStatusBar = globalService as IVsStatusbar;
            

            // startProgress must lie between 0 and maxValue; the check runs after the UI thread
            // switch, so the exception surfaces from the awaited task.
            if (startProgress > maxValue)
                throw new Exception($"Value has to be equal or between 0 and {maxValue}.");

            vsStatusBar.Clear();

            // A zero cookie asks Progress to allocate a new one, which it writes back here; the
            // lambdas capture this same variable, so later calls reuse that cookie.
            uint messageCookie = 0;
            vsStatusBar.Progress(ref messageCookie, 1, message, startProgress, maxValue);

            var result = new UpdateProgressMessageInfo(async () =>
            {
                await threadingService.SwitchToUiThreadAsync();
                // Passing 0 as the in-progress flag ends and clears the progress display.
                vsStatusBar.Progress(ref messageCookie, 0, message, 0, maxValue);
            }, async i =>
            {
                await threadingService.SwitchToUiThreadAsync();
                // At or beyond maxValue the progress is cleared instead of drawn full.
                if (i >= maxValue)
                {
                    vsStatusBar.Progress(ref messageCookie, 0, message, 0, maxValue);
                }
                else
                {
                    vsStatusBar.Progress(ref messageCookie, 1, message, i, maxValue);
                }
            }, messageCookie, maxValue);

            // Draws the start value through the same path as later updates; if startProgress
            // equals maxValue, ProgressFinished fires here, before the caller has the object to
            // subscribe to.
            await result.UpdateProcessAsync(startProgress);

            return result;
        }

        /// <summary>
        /// Caller-side handle for one progress display; all values are clamped to the maxValue
        /// passed in by ShowProgressWithMessageAsync.
        /// </summary>
        public class UpdateProgressMessageInfo
        {
            private readonly Func<Task> cancelProgress;
            private readonly Func<uint, Task> updateProcess;
            private readonly uint maxValue;
            private uint percentage;

            public event Action ProgressFinished;

            internal UpdateProgressMessageInfo(Func<Task> cancelProgress, Func<uint, Task> updateProcess, uint messageHandleId, uint maxValue)
            {
                this.cancelProgress = cancelProgress ?? throw new ArgumentNullException(nameof(cancelProgress));
                this.updateProcess = updateProcess ?? throw new ArgumentNullException(nameof(updateProcess));
                this.maxValue = maxValue;
                MessageHandleId = messageHandleId;
            }

            public uint Percentage
            {
                get { return percentage; }
                // Clamps instead of throwing; with maxValue 100, setting 130 stores 100.
                protected set { percentage = (value > maxValue) ? maxValue : value; }
            }

            public async Task CancelProgressAsync()
                => await cancelProgress();

            public async Task UpdateProcessAsync(uint percentage)
            {
                Percentage = percentage;
                await updateProcess(Percentage);
                // Fires on every update that lands on the maximum, so repeated updates at maxValue
                // raise it again.
                if (Percentage == maxValue)
                    OnProgressFinished();
            }

            public async Task IncreaseByAsync(uint by = 1)
            {
                var newPrecentage = Percentage;
                // Example: Percentage 95, by 10 and maxValue 100 gives 105, so 100 is used.
                if (newPrecentage + by <= maxValue)
                {
                    newPrecentage += by;
                }
                else
                {
                    newPrecentage = maxValue;
                }
                await UpdateProcessAsync(newPrecentage);
            }

            public uint MessageHandleId { get; protected set; }

            protected virtual void OnProgressFinished()
            {
                ProgressFinished?.Invoke();
            }

            /// <summary>
            /// Converts a count into a whole percentage rounded down; for example, 1 of 3 gives 33.
            /// The overloads differ only in arithmetic type, and none clamp, so a current above
            /// total gives more than 100.
            /// </summary>
            public uint GetPercentage(uint current, uint total)
            {
                // For uint this rejects only zero.
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                // Widening to ulong keeps current * 100 from overflowing before the division.
                return (uint)((ulong)current * 100 / total);
            }

            public uint GetPercentage(int current, int total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                // Dividing as decimal keeps the fraction: 1 of 3 is 0.333... times 100, truncated
                // to 33.
                return (uint)((decimal)current / total * 100);
            }

            public uint GetPercentage(double current, double total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                return (uint)((current / total) * 100);
            }

            public uint GetPercentage(long current, long total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                return (uint)((double)current / total * 100);
            }

            public uint GetPercentage(decimal current, decimal total)
            {
                if (total <= decimal.Zero)
                    throw new ArgumentOutOfRangeException(nameof(total));

                return (uint)((current / total) * 100);
            }
        }
    }
}
