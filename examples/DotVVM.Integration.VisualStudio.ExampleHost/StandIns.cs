// Small stand-ins for what Visual Studio's editor hands a package's parts while it runs a job: the quick info session
// the editor opens at the mouse position, and the UI-thread operation context of a command.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>A quick info session at one point of a view.</summary>
    public sealed class QuickInfoSession : IAsyncQuickInfoSession
    {
        private readonly ITrackingPoint triggerPoint;

        public QuickInfoSession(ITextView textView, SnapshotPoint point)
        {
            TextView = textView;
            triggerPoint = point.Snapshot.CreateTrackingPoint(point.Position, PointTrackingMode.Positive);
        }

        public ITextView TextView { get; }
        public PropertyCollection Properties { get; } = new PropertyCollection();
        public IEnumerable<object> Content => new object[0];
        public bool HasInteractiveContent => false;
        public QuickInfoSessionOptions Options => QuickInfoSessionOptions.None;
        public QuickInfoSessionState State => QuickInfoSessionState.Calculating;
        public ITrackingSpan ApplicableToSpan => null;
        public event EventHandler<QuickInfoSessionStateChangedEventArgs> StateChanged { add { } remove { } }

        public ITrackingPoint GetTriggerPoint(ITextBuffer textBuffer) => textBuffer == triggerPoint.TextBuffer || textBuffer == TextView.TextBuffer ? triggerPoint : null;
        public SnapshotPoint? GetTriggerPoint(ITextSnapshot snapshot) => triggerPoint.GetPoint(snapshot);
        public System.Threading.Tasks.Task DismissAsync() => System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>The operation context of a command run on the host's thread: never cancelled, no progress shown.</summary>
    public sealed class HostUIContext : IUIThreadOperationContext
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public CancellationToken UserCancellationToken => cancellation.Token;
        public bool AllowCancellation => false;
        public string Description => "";
        public IEnumerable<IUIThreadOperationScope> Scopes => new IUIThreadOperationScope[0];
        public PropertyCollection Properties { get; } = new PropertyCollection();
        public IUIThreadOperationScope AddScope(bool allowCancellation, string description) => throw new NotSupportedException();
        public void TakeOwnership() { }
        public void Dispose() => cancellation.Dispose();
    }

    /// <summary>The light bulb's requested categories.</summary>
    public sealed class SuggestedActionCategories : ISuggestedActionCategorySet
    {
        private readonly HashSet<string> categories;

        public SuggestedActionCategories(params string[] categories) { this.categories = new HashSet<string>(categories); }

        public bool Contains(string categoryName) => categories.Contains(categoryName) || categories.Contains(PredefinedSuggestedActionCategoryNames.Any);
        public IEnumerator<string> GetEnumerator() => categories.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
