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
        public IUIThreadOperationScope AddScope(bool allowCancellation, string description) => new Scope(this, allowCancellation, description);
        public void TakeOwnership() { }
        public void Dispose() => cancellation.Dispose();

        private sealed class Scope : IUIThreadOperationScope
        {
            public Scope(IUIThreadOperationContext context, bool allowCancellation, string description)
            {
                Context = context;
                AllowCancellation = allowCancellation;
                Description = description;
            }

            public bool AllowCancellation { get; set; }
            public string Description { get; set; }
            public IUIThreadOperationContext Context { get; }
            public IProgress<ProgressInfo> Progress { get; } = new Progress<ProgressInfo>();
            public void Dispose() { }
        }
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

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    using System.ComponentModel.Composition;
    using Microsoft.VisualStudio.Editor;
    using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
    using Microsoft.VisualStudio.Text.Classification;

    /// <summary>
    /// Editor services Visual Studio exports that the host has no stand-in for: their WPF parts (formats) do not exist
    /// under Mono, so they are exported as absent (null). The glyph service has
    /// no images to give; the HTML editor's schema manager is the stand-in's.
    /// </summary>
    public sealed class EditorServices
    {
        [Export(typeof(IGlyphService))]
        public IGlyphService GlyphService { get; } = new NoImagesGlyphService();

        [Export(typeof(IClassificationFormatMapService))]
        public IClassificationFormatMapService ClassificationFormatMapService => null;

        [Export(typeof(Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces.IHtmlSchemaManager))]
        public Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces.IHtmlSchemaManager HtmlSchemaManager { get; } = new Microsoft.WebTools.Languages.Html.Editor.Schemas.HtmlSchemaManager();
    }
}

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Microsoft.VisualStudio.Language.Intellisense;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Utilities;

    /// <summary>
    /// The HTML editor's completion session at one point of a view (the lists are the host's to show); started by the
    /// legacy broker, its completion sources fill its completion sets.
    /// </summary>
    public sealed class HtmlCompletionSession : ICompletionSession
    {
        private readonly ITrackingPoint triggerPoint;
        private readonly IList<ICompletionSource> sources;
        private readonly ObservableCollection<CompletionSet> completionSets = new ObservableCollection<CompletionSet>();

        public HtmlCompletionSession(ITextView textView, SnapshotPoint point, IList<ICompletionSource> sources = null)
        {
            TextView = textView;
            triggerPoint = point.Snapshot.CreateTrackingPoint(point.Position, PointTrackingMode.Positive);
            this.sources = sources ?? new ICompletionSource[0];
            CompletionSets = new ReadOnlyObservableCollection<CompletionSet>(completionSets);
        }

        public ITextView TextView { get; }
        public PropertyCollection Properties { get; } = new PropertyCollection();
        public ReadOnlyObservableCollection<CompletionSet> CompletionSets { get; }
        public CompletionSet SelectedCompletionSet { get; set; }
        public bool IsStarted => true;
        public bool IsDismissed { get; private set; }
        public IIntellisensePresenter Presenter => null;

        public ITrackingPoint GetTriggerPoint(ITextBuffer textBuffer) => triggerPoint;
        public SnapshotPoint? GetTriggerPoint(ITextSnapshot textSnapshot) => triggerPoint.GetPoint(textSnapshot);

        /// <summary>The sources fill the completion sets (filtered by the text typed so far); a session that gets none is dismissed.</summary>
        public void Start()
        {
            var sets = new List<CompletionSet>();
            foreach (var source in sources)
                source.AugmentCompletionSession(this, sets);
            foreach (var set in sets)
                completionSets.Add(set);
            SelectedCompletionSet = completionSets.FirstOrDefault();
            if (completionSets.Count == 0)
                Dismiss();
            Filter();
        }

        public void Dismiss()
        {
            IsDismissed = true;
            Dismissed?.Invoke(this, EventArgs.Empty);
        }
        public void Recalculate() { }
        public bool Match() => false;
        public void Collapse() { }

        /// <summary>Each set keeps the items that match the text typed into its span, and selects the best one.</summary>
        public void Filter()
        {
            foreach (var set in completionSets)
            {
                set.Filter();
                set.SelectBestMatch();
            }
        }

        /// <summary>The selected item's insertion text replaces the span its set applies to; the caret goes after it.</summary>
        public void Commit()
        {
            var completion = SelectedCompletionSet?.SelectionStatus?.Completion;
            if (completion != null)
            {
                var span = SelectedCompletionSet.ApplicableTo;
                var snapshot = span.TextBuffer.Replace(span.GetSpan(span.TextBuffer.CurrentSnapshot), completion.InsertionText);
                TextView.Caret.MoveTo(span.GetEndPoint(snapshot));
                Committed?.Invoke(this, EventArgs.Empty);
            }
            Dismiss();
        }

        public event EventHandler<ValueChangedEventArgs<CompletionSet>> SelectedCompletionSetChanged { add { } remove { } }
        public event EventHandler Committed;
        public event EventHandler PresenterChanged { add { } remove { } }
        public event EventHandler Recalculated { add { } remove { } }
        public event EventHandler Dismissed;
    }
}

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    using Microsoft.VisualStudio.Language.Intellisense;

    /// <summary>The editor's glyph service under Mono, where there are no WPF images: every glyph is absent.</summary>
    public sealed class NoImagesGlyphService : IGlyphService
    {
        public System.Windows.Media.ImageSource GetGlyph(StandardGlyphGroup group, StandardGlyphItem item) => null;
    }
}

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    using System.Collections.Generic;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary>The shell's activity log (SVsActivityLog): the entries are kept in memory, as type, source and message.</summary>
    public sealed class HostActivityLog : IVsActivityLog
    {
        public List<string> Entries { get; } = new List<string>();

        public int LogEntry(uint actType, string pszSource, string pszDescription)
        {
            Entries.Add($"{(__ACTIVITYLOG_ENTRYTYPE)actType} {pszSource}: {pszDescription}");
            return VSConstants.S_OK;
        }

        public int LogEntryGuid(uint actType, string pszSource, string pszDescription, System.Guid guid) => LogEntry(actType, pszSource, $"{pszDescription} ({guid})");
        public int LogEntryHr(uint actType, string pszSource, string pszDescription, int hr) => LogEntry(actType, pszSource, $"{pszDescription} (0x{hr:x8})");
        public int LogEntryGuidHr(uint actType, string pszSource, string pszDescription, System.Guid guid, int hr) => LogEntry(actType, pszSource, $"{pszDescription} ({guid}, 0x{hr:x8})");
        public int LogEntryPath(uint actType, string pszSource, string pszDescription, string pszPath) => LogEntry(actType, pszSource, $"{pszDescription} ({pszPath})");
        public int LogEntryGuidPath(uint actType, string pszSource, string pszDescription, System.Guid guid, string pszPath) => LogEntry(actType, pszSource, $"{pszDescription} ({guid}, {pszPath})");
        public int LogEntryHrPath(uint actType, string pszSource, string pszDescription, int hr, string pszPath) => LogEntry(actType, pszSource, $"{pszDescription} (0x{hr:x8}, {pszPath})");
        public int LogEntryGuidHrPath(uint actType, string pszSource, string pszDescription, System.Guid guid, int hr, string pszPath) => LogEntry(actType, pszSource, $"{pszDescription} ({guid}, 0x{hr:x8}, {pszPath})");
    }
}
