using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    [Export]
    public class IdeStatusBarService
    {
        public IVsStatusbar VsStatusBar { get; }

        [ImportingConstructor]
        public IdeStatusBarService(
            SVsServiceProvider serviceProvider)
        {
            // The status bar is looked up once at composition; if the service is missing this
            // stays null and every later call throws.
            VsStatusBar = serviceProvider.GetService(typeof(SVsStatusbar)) as IVsStatusbar;
        }

        public void ShowMessage(string message)
        {
            // Clearing first drops any text or progress left by an earlier message.
            VsStatusBar.Clear();
            VsStatusBar.SetText(message);
        }

        public UpdateProgressMessageInfo ShowProgressWithMessage(string message, uint startProgress = 0, uint maxValue = 100)
        {
            if (startProgress > maxValue)
                throw new Exception($"Value has to be equal or between 0 and {maxValue}.");

            VsStatusBar.Clear();
            // The cookie starts at 0 so the first Progress call allocates it; the lambdas capture
            // this local by reference and pass it back so later calls update the same bar.
            uint messageCookie = 0;
            VsStatusBar.Progress(ref messageCookie, 1, message, startProgress, maxValue);
            var progressInfo = new UpdateProgressMessageInfo(
                cancelProgress: () =>
                {
                    VsStatusBar.Progress(ref messageCookie, 0, message, 0, maxValue);
                },
                updateProcess: (i) =>
                {
                    // Reaching maxValue ends the progress (in-progress flag 0) instead of showing
                    // a full bar.
                    if (i >= maxValue)
                    {
                        VsStatusBar.Progress(ref messageCookie, 0, message, 0, maxValue);
                    }
                    else
                    {
                        VsStatusBar.Progress(ref messageCookie, 1, message, i, maxValue);
                    }
                },
                messageHandleId: messageCookie, maxValue: maxValue);

            // Runs the update path once so that startProgress == maxValue clears the bar at once
            // and raises ProgressFinished before the caller can subscribe.
            progressInfo.UpdateProcess(startProgress);

            return progressInfo;
        }


        /// <summary>
        /// Handle for one status-bar progress; values are clamped to maxValue, which is not
        /// necessarily 100.
        /// </summary>
        public class UpdateProgressMessageInfo
        {
            private readonly Action cancelProgress;
            private readonly Action<uint> updateProcess;
            private readonly uint maxValue;

            private uint percentage;

            /// <summary>
            /// Events that occurs when a UpdateProgress has 100 percentage.
            /// </summary>
            public event Action ProgressFinished;

            internal UpdateProgressMessageInfo(Action cancelProgress, Action<uint> updateProcess, uint messageHandleId, uint maxValue)
            {
                if (cancelProgress == null)
                    throw new ArgumentNullException(nameof(cancelProgress));
                if (updateProcess == null)
                    throw new ArgumentNullException(nameof(updateProcess));

                this.cancelProgress = cancelProgress;
                this.updateProcess = updateProcess;
                this.maxValue = maxValue;
                MessageHandleId = messageHandleId;
            }

            /// <summary>
            /// Gets the current percentage.
            /// </summary>
            public uint Percentage
            {
                get { return percentage; }
                // Clamps instead of throwing, e.g. with maxValue 100, setting 150 stores 100.
                protected set { percentage = value > maxValue ? maxValue : value; }
            }

            /// <summary>
            /// Call this method for cancel and return to Ready state.
            /// </summary>
            public void CancelProgress()
            {
                cancelProgress();
            }

            /// <summary>
            /// Call this method to update your progress.
            /// </summary>
            /// <param name="percentage">Absolute percentage.</param>
            public void UpdateProcess(uint percentage)
            {
                Percentage = percentage;

                updateProcess(Percentage);

                // Fires on every update that reaches maxValue, so repeated final updates raise
                // ProgressFinished more than once.
                if (Percentage == maxValue)
                    OnProgressFinished();
            }

            /// <summary>
            /// Call this method for increase by value.
            /// </summary>
            /// <param name="by">Percentage.</param>
            public void IncreaseBy(uint by = 1)
            {
                uint newValue = Percentage;
                // Caps at maxValue, e.g. at 98 with maxValue 100, IncreaseBy(5) gives 100; a sum
                // above uint.MaxValue wraps and passes the check.
                if (newValue + by <= maxValue)
                {
                    newValue += by;
                }
                else
                {
                    newValue = maxValue;
                }

                UpdateProcess(newValue);
            }

            public uint MessageHandleId { get; protected set; }

            protected virtual void OnProgressFinished()
            {
                ProgressFinished?.Invoke();
            }

            /// <summary>
            /// Returns the percentage of <paramref name="current"/> value from <paramref name="total"/> source.
            /// </summary>
            /// <param name="current">Current value.</param>
            /// <param name="total">Absolute value.</param>
            public uint GetPercentage(uint current, uint total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                // Truncates toward zero, e.g. 2 of 3 gives 66; current above total gives more than
                // 100, which Percentage later clamps to maxValue.
                return (uint)(((double)current / total) * 100);
            }

            /// <summary>
            /// Returns the percentage of <paramref name="current"/> value from <paramref name="total"/> source.
            /// </summary>
            /// <param name="current">Current value.</param>
            /// <param name="total">Absolute value.</param>
            public uint GetPercentage(int current, int total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                // Negative current gives a negative decimal, and the uint cast throws
                // OverflowException.
                return (uint)(((decimal)current / total) * 100);
            }

            /// <summary>
            /// Returns the percentage of <paramref name="current"/> value from <paramref name="total"/> source.
            /// </summary>
            /// <param name="current">Current value.</param>
            /// <param name="total">Absolute value.</param>
            public uint GetPercentage(double current, double total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                return (uint)((current / total) * 100);
            }

            /// <summary>
            /// Returns the percentage of <paramref name="current"/> value from <paramref name="total"/> source.
            /// </summary>
            /// <param name="current">Current value.</param>
            /// <param name="total">Absolute value.</param>
            public uint GetPercentage(long current, long total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                return (uint)(((double)current / total) * 100);
            }

            /// <summary>
            /// Returns the percentage of <paramref name="current"/> value from <paramref name="total"/> source.
            /// </summary>
            /// <param name="current">Current value.</param>
            /// <param name="total">Absolute value.</param>
            public uint GetPercentage(decimal current, decimal total)
            {
                if (total <= 0)
                    throw new ArgumentOutOfRangeException(nameof(total));

                return (uint)((current / total) * 100);
            }
        }
    }
}
