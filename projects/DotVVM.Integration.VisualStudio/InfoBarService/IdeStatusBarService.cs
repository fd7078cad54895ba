/*
 * Drives the Visual Studio status bar: ShowMessageAsync replaces its text, and
 * ShowProgressWithMessageAsync starts a progress indicator and returns an
 * UpdateProgressMessageInfo handle. The handle holds two closures that switch to the UI thread and
 * call IVsStatusbar.Progress with a shared cookie. One closure ends the progress and the other
 * sets a value. Callers then move the progress with UpdateProcessAsync or IncreaseByAsync, which
 * clamp to maxValue and raise ProgressFinished when it is reached.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    /// <summary>
    /// Makes interaction with Message Bar in the IDE Status bar
    /// </summary>
    [Export]
    public class IdeStatusBarService
    {
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public IdeStatusBarService(IThreadingService threadingService)
        {
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Displays a message bar with text.
        /// </summary>
        /// <param name="message">A message to be displayed in the message bar</param>
        /// <returns>Returns a task representing the async operation</returns>
        public async Task ShowMessageAsync(string message)
        {
            await threadingService.SwitchToUiThreadAsync();
            // The status bar service is fetched on each call, and Clear removes earlier text
            // before the new text is set.
            var barMessage = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsStatusbar)) as IVsStatusbar;
            barMessage.Clear();
            barMessage.SetText(message);
        }

        /// <summary>
        /// Shows progress message however is not interactable!
        /// </summary>
        /// <param name="message"><value cref="message">A message that should be displayed</value></param>
        /// <param name="startProgress">Percentage from wich the progress should start</param>
        /// <param name="maxValue">Maximum value for the progress. Default is 100 percent.</param>
        /// <returns></returns>
        public async Task<UpdateProgressMessageInfo> ShowProgressWithMessageAsync(string message, uint startProgress = 0, uint maxValue = 100)
        {
            await threadingService.SwitchToUiThreadAsync();
            var getStatusBarServiceTask = AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsStatusbar));
            var vsStatusBar = await getStatusBarServiceTask as IVsStatusbar;

            // Checked only after the switch to the UI thread and the service lookup; a
            // startProgress equal to maxValue is allowed.
            if (startProgress > maxValue)
                throw new Exception($"Value has to be equal or between 0 and { maxValue }.");

            vsStatusBar.Clear();
            uint messageCookie = 0;
            // The cookie starts at 0 and is passed by reference so the status bar can assign it;
            // the closures below capture the same variable, so every later Progress call reuses
            // that value.
            vsStatusBar.Progress(ref messageCookie, 1 /* true */, message, startProgress, maxValue);

            var returnValue = new UpdateProgressMessageInfo(
                async () =>
                {
                    await threadingService.SwitchToUiThreadAsync();
                    vsStatusBar.Progress(ref messageCookie, 0 /* false */, message, 0, maxValue);
                },
                async (i) =>
                {
                    await threadingService.SwitchToUiThreadAsync();
                    // Reaching or passing maxValue ends the progress display rather than drawing a
                    // full bar.
                    if (i >= maxValue)
                    {
                        vsStatusBar.Progress(ref messageCookie, 0 /* false */, message, 0, maxValue);
                    }
                    else
                    {
                        vsStatusBar.Progress(ref messageCookie, 1 /* true */, message, i, maxValue);
                    }
                },
                messageCookie,
                maxValue);

            // Shows the starting value through the same path as later updates; when startProgress
            // equals maxValue the display is ended at once.
            await returnValue.UpdateProcessAsync(startProgress);
            return returnValue;
        }

        public class UpdateProgressMessageInfo
        {
            public event Action ProgressFinished;

            private readonly Func<Task> cancelProgress;
            private readonly Func<uint, Task> updateProcess;
            private readonly uint maxValue;
            private uint percentage;

            public uint Percentage
            {
                get => percentage;
                protected set
                {
                    // Clamps to maxValue; for example, 150 becomes 100 with the default maximum.
                    percentage = value > maxValue ? maxValue : value;
                }
            }

            internal UpdateProgressMessageInfo(Func<Task> cancelProgress, Func<uint, Task> updateProcess, uint messageHandleId, uint maxValue)
            {
                this.cancelProgress = cancelProgress ?? throw new ArgumentNullException(nameof(cancelProgress));
                this.updateProcess = updateProcess ?? throw new ArgumentNullException(nameof(updateProcess));
                this.maxValue = maxValue;
                this.MessageHandleId = messageHandleId;
            }

            public async Task CancelProgressAsync()
            {
                await cancelProgress();
            }

            public async Task UpdateProcessAsync(uint percentage)
            {
                this.Percentage = percentage;
                await updateProcess(Percentage);

                // Raised on every update that lands on maxValue, so repeated calls at the maximum
                // raise the event again.
                if (this.Percentage == maxValue)
                    this.OnProgressFinished();
            }

            public async Task IncreaseByAsync(uint by = 1)
            {
                uint currentValue = Percentage;
                // Example: Percentage 95, by 10 and maxValue 100 give 100 rather than 105.
                if (currentValue + by <= maxValue)
                    currentValue += by;
                else
                    currentValue = maxValue;

                await this.UpdateProcessAsync(currentValue);
            }

            /// <summary>
            /// A copy of the cookie taken at construction, after the first Progress call.
            /// </summary>
            public uint MessageHandleId { get; protected set; }

            protected virtual void OnProgressFinished()
            {
                this.ProgressFinished?.Invoke();
            }

            /// <summary>
            /// Percent of total out of 100, not out of maxValue, truncated and not clamped; the
            /// ulong product avoids overflow, so 1 of 3 gives 33.
            /// </summary>
            public uint GetPercentage(uint current, uint total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                return (uint)((ulong)current * 100 / total);
            }

            public uint GetPercentage(int current, int total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                // Decimal division keeps the fraction until the final cast, so 2 of 3 gives 66.
                return (uint)((decimal)current / (decimal)total * 100);
            }

            public uint GetPercentage(double current, double total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                // The cast truncates toward zero, so 2 of 3 gives 66 rather than 67.
                return (uint)(current / total * 100);
            }

            public uint GetPercentage(long current, long total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                return (uint)((double)current / (double)total * 100);
            }

            public uint GetPercentage(decimal current, decimal total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                return (uint)((current / total) * 100);
            }
        }
    }
}
