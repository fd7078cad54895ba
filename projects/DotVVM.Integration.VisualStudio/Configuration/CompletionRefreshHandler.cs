using System;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    /// <summary>
    /// One shared hub: a refresh request first lets the completion providers drop their caches
    /// (RefreshCompletion), then lets the consumers of their results recompute
    /// (AfterRefreshCompletion).
    /// </summary>
    public class CompletionRefreshHandler
    {
        public static CompletionRefreshHandler Instance { get; } = new CompletionRefreshHandler();

        public event EventHandler RefreshCompletion;

        public event EventHandler AfterRefreshCompletion;

        public void NotifyRefreshNeeded()
        {
            RefreshCompletion?.Invoke(this, EventArgs.Empty);
            AfterRefreshCompletion?.Invoke(this, EventArgs.Empty);
        }
    }
}
