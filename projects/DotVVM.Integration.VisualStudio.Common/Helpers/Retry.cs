using System;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Common.Helpers
{
    /// <summary>
    /// Runs an action again after a failure, waiting between the attempts.
    /// </summary>
    public class Retry
    {
        /// <summary>
        /// Runs <paramref name="action"/> at most <paramref name="maxAttemptCount"/> times, waiting
        /// <paramref name="retryInterval"/> after each failure; the last failure is thrown.
        /// </summary>
        public async Task Do(Action action, TimeSpan retryInterval, int maxAttemptCount)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch when (attempt < maxAttemptCount)
                {
                    await Task.Delay(retryInterval);
                }
            }
        }
    }
}
