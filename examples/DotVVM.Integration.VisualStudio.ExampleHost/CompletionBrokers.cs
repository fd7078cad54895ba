// Stand-ins for the completion brokers of Visual Studio's editor, without presenters (nothing is shown): a session
// starts over the composed completion sources of the content type at the trigger point, its items are filtered by the
// text typed into the span it applies to, and a commit goes through the commit managers of the content type (or, when
// none handles it, replaces that span with the item's insertion text).
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>The async completion broker: at most one session a view, kept in the view's properties.</summary>
    [Export(typeof(IAsyncCompletionBroker))]
    public sealed class AsyncCompletionBroker : IAsyncCompletionBroker
    {
        [ImportMany]
        internal IEnumerable<Lazy<IAsyncCompletionSourceProvider, IDictionary<string, object>>> SourceProviders { get; set; }

        [ImportMany]
        internal IEnumerable<Lazy<IAsyncCompletionCommitManagerProvider, IDictionary<string, object>>> CommitManagerProviders { get; set; }

        public event EventHandler<CompletionTriggeredEventArgs> CompletionTriggered;

        public bool IsCompletionActive(ITextView textView) => GetSession(textView) != null;

        public bool IsCompletionSupported(IContentType contentType) => For(SourceProviders, contentType).Any();

        public bool IsCompletionSupported(IContentType contentType, ITextViewRoleSet roles) => IsCompletionSupported(contentType);

        public IAsyncCompletionSession GetSession(ITextView textView)
            => textView.Properties.TryGetProperty(typeof(AsyncCompletionSession), out AsyncCompletionSession session) && !session.IsDismissed ? session : null;

        /// <summary>
        /// A new session with the sources that take part at the point (those that take part exclusively, when there are
        /// any), or null when none does; an open session is returned as it is.
        /// </summary>
        public IAsyncCompletionSession TriggerCompletion(ITextView textView, CompletionTrigger trigger, SnapshotPoint triggerLocation, CancellationToken token)
        {
            var open = GetSession(textView);
            if (open != null)
                return open;
            var contentType = triggerLocation.Snapshot.TextBuffer.ContentType;
            var starts = For(SourceProviders, contentType)
                .Select(p => p.GetOrCreate(textView))
                .Where(s => s != null)
                .Select(s => (Source: s, Start: s.InitializeCompletion(trigger, triggerLocation, token)))
                .Where(s => s.Start.Participation != CompletionParticipation.DoesNotProvideItems)
                .ToList();
            if (starts.Any(s => s.Start.Participation == CompletionParticipation.ExclusivelyProvidesItems))
                starts = starts.Where(s => s.Start.Participation == CompletionParticipation.ExclusivelyProvidesItems).ToList();
            if (starts.Count == 0)
                return null;
            var span = starts.Select(s => s.Start.ApplicableToSpan).FirstOrDefault(s => s != default);
            if (span == default)
                span = new SnapshotSpan(triggerLocation, 0);
            var commitManagers = For(CommitManagerProviders, contentType).Select(p => p.GetOrCreate(textView)).Where(m => m != null).ToList();
            var session = new AsyncCompletionSession(textView, span, starts.Select(s => s.Source).ToList(), commitManagers);
            textView.Properties[typeof(AsyncCompletionSession)] = session;
            CompletionTriggered?.Invoke(this, new CompletionTriggeredEventArgs(session, textView));
            return session;
        }

        public System.Threading.Tasks.Task<AggregatedCompletionContext> GetAggregatedCompletionContextAsync(ITextView textView, CompletionTrigger trigger, SnapshotPoint triggerLocation, CancellationToken token)
            => throw new NotSupportedException("The host's broker has no aggregated contexts.");

        private static IEnumerable<T> For<T>(IEnumerable<Lazy<T, IDictionary<string, object>>> exports, IContentType contentType)
            => VisualStudioHost.ForContentType(exports, contentType).Select(e => e.Value);
    }

    /// <summary>A completion session over the sources that took part when it was triggered.</summary>
    public sealed class AsyncCompletionSession : IAsyncCompletionSession
    {
        private readonly IList<IAsyncCompletionSource> sources;
        private readonly IList<IAsyncCompletionCommitManager> commitManagers;
        private ImmutableArray<CompletionItem>? items;

        public AsyncCompletionSession(ITextView textView, SnapshotSpan applicableTo, IList<IAsyncCompletionSource> sources, IList<IAsyncCompletionCommitManager> commitManagers)
        {
            TextView = textView;
            ApplicableToSpan = applicableTo.Snapshot.CreateTrackingSpan(applicableTo, SpanTrackingMode.EdgeInclusive);
            this.sources = sources;
            this.commitManagers = commitManagers;
        }

        public ITextView TextView { get; }
        public ITrackingSpan ApplicableToSpan { get; }
        public bool IsDismissed { get; private set; }
        public PropertyCollection Properties { get; } = new PropertyCollection();

        public event EventHandler<CompletionItemEventArgs> ItemCommitted;
        public event EventHandler Dismissed;
        public event EventHandler<ComputedCompletionItemsEventArgs> ItemsUpdated;

        /// <summary>The typed text: what the span the session applies to holds now, up to the caret when it is in the span.</summary>
        private string TypedText
        {
            get
            {
                var span = ApplicableToSpan.GetSpan(ApplicableToSpan.TextBuffer.CurrentSnapshot);
                var caret = TextView.Caret.Position.BufferPosition.Position;
                return span.Start <= caret && caret <= span.End ? span.Snapshot.GetText(span.Start, caret - span.Start) : span.GetText();
            }
        }

        /// <summary>The sources are asked for their items once; later calls only filter them again.</summary>
        public void OpenOrUpdate(CompletionTrigger trigger, SnapshotPoint triggerLocation, CancellationToken token)
        {
            if (IsDismissed)
                return;
            if (items == null)
            {
                var span = ApplicableToSpan.GetSpan(triggerLocation.Snapshot);
                items = ThreadHelper.JoinableTaskFactory.Run(async () =>
                {
                    var all = new List<CompletionItem>();
                    foreach (var source in sources)
                        all.AddRange((await source.GetCompletionContextAsync(this, trigger, triggerLocation, span, token)).ItemList);
                    return all.ToImmutableArray();
                });
            }
            ItemsUpdated?.Invoke(this, new ComputedCompletionItemsEventArgs(GetComputedItems(token)));
        }

        /// <summary>The items whose filter text starts with the typed text (any case); the first matching its case is selected.</summary>
        public ComputedCompletionItems GetComputedItems(CancellationToken token)
        {
            if (items == null || IsDismissed)
                return ComputedCompletionItems.Empty;
            var typed = TypedText;
            var matching = items.Value.Where(i => i.FilterText.StartsWith(typed, StringComparison.OrdinalIgnoreCase)).ToImmutableArray();
            var selected = matching.FirstOrDefault(i => i.FilterText.StartsWith(typed, StringComparison.Ordinal)) ?? matching.FirstOrDefault();
            return new ComputedCompletionItems(matching, null, selected, false, false);
        }

        public bool ShouldCommit(char typeChar, SnapshotPoint triggerLocation, CancellationToken token)
            => commitManagers.Any(m => m.ShouldCommitCompletion(this, triggerLocation, typeChar, token));

        /// <summary>Commits the selected item: a commit manager that handles it decides, else its text replaces the span.</summary>
        public CommitBehavior Commit(char typedChar, CancellationToken token)
        {
            var item = GetComputedItems(token).SelectedItem;
            if (item == null)
                return CommitBehavior.CancelCommit;
            var buffer = ApplicableToSpan.TextBuffer;
            var behavior = CommitBehavior.None;
            var handled = false;
            foreach (var manager in commitManagers)
            {
                var result = manager.TryCommit(this, buffer, item, typedChar, token);
                if (result.IsHandled)
                {
                    handled = true;
                    behavior = result.Behavior;
                    break;
                }
            }
            if (!handled)
            {
                var snapshot = buffer.Replace(ApplicableToSpan.GetSpan(buffer.CurrentSnapshot), item.InsertText);
                TextView.Caret.MoveTo(ApplicableToSpan.GetEndPoint(snapshot));
            }
            ItemCommitted?.Invoke(this, new CompletionItemEventArgs(item));
            Dismiss();
            return behavior;
        }

        public bool CommitIfUnique(CancellationToken token)
        {
            if (GetComputedItems(token).Items.Count() != 1)
                return false;
            Commit('\0', token);
            return true;
        }

        public void Dismiss()
        {
            if (IsDismissed)
                return;
            IsDismissed = true;
            TextView.Properties.RemoveProperty(typeof(AsyncCompletionSession));
            Dismissed?.Invoke(this, EventArgs.Empty);
        }

        CompletionList<T> IAsyncCompletionSession.CreateCompletionList<T>(IEnumerable<T> items) => throw new NotSupportedException("The host's sessions build no completion lists.");
    }

    /// <summary>The legacy completion broker: sessions whose completion sets the legacy completion sources of the content type fill, in their order.</summary>
    [Export(typeof(ICompletionBroker))]
    public sealed class CompletionBroker : ICompletionBroker
    {
        [ImportMany]
        internal IEnumerable<Lazy<ICompletionSourceProvider, IDictionary<string, object>>> SourceProviders { get; set; }

        private static List<HtmlCompletionSession> Sessions(ITextView textView)
            => textView.Properties.GetOrCreateSingletonProperty(typeof(CompletionBroker), () => new List<HtmlCompletionSession>());

        public bool IsCompletionActive(ITextView textView) => Sessions(textView).Any(s => !s.IsDismissed);

        public ReadOnlyCollection<ICompletionSession> GetSessions(ITextView textView)
            => Sessions(textView).Where(s => !s.IsDismissed).Cast<ICompletionSession>().ToList().AsReadOnly();

        public void DismissAllSessions(ITextView textView)
        {
            foreach (var session in Sessions(textView).ToList())
                session.Dismiss();
            Sessions(textView).Clear();
        }

        public ICompletionSession TriggerCompletion(ITextView textView)
            => TriggerCompletion(textView, textView.TextSnapshot.CreateTrackingPoint(textView.Caret.Position.BufferPosition.Position, PointTrackingMode.Positive), true);

        /// <summary>A started session, or null (and the session dismissed) when no source gave it a completion set.</summary>
        public ICompletionSession TriggerCompletion(ITextView textView, ITrackingPoint triggerPoint, bool trackCaret)
        {
            var session = (HtmlCompletionSession)CreateCompletionSession(textView, triggerPoint, trackCaret);
            session.Start();
            return session.IsDismissed ? null : session;
        }

        public ICompletionSession CreateCompletionSession(ITextView textView, ITrackingPoint triggerPoint, bool trackCaret)
        {
            var point = triggerPoint.GetPoint(triggerPoint.TextBuffer.CurrentSnapshot);
            var sources = Jobs.Ordered(VisualStudioHost.ForContentType(SourceProviders, point.Snapshot.TextBuffer.ContentType))
                .Select(p => p.TryCreateCompletionSource(point.Snapshot.TextBuffer))
                .Where(s => s != null)
                .ToList();
            var session = new HtmlCompletionSession(textView, point, sources);
            Sessions(textView).Add(session);
            return session;
        }
    }
}
