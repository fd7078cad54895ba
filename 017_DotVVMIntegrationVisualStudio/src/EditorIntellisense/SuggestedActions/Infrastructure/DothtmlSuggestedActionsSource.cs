/*
 * Supplies light-bulb suggested actions for dothtml documents. For each request it locates the
 * caret in the document's HTML tree and builds a SuggestedActionContext from it. It then queries
 * the imported IDothtmlSuggestedActionProvider instances, and each provider that reports actions
 * contributes a high-priority set anchored to the element's start tag. The HTML tree becomes
 * available only when the HtmlEditorDocument service is added to the buffer. At that point the
 * source subscribes to tree updates and caret moves and raises SuggestedActionsChanged on each
 * one. These subscriptions are removed when the matching text view disconnects. A provider that
 * throws is logged and skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Document;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Html.Tree.Utility;
using Microsoft.WebTools.Languages.Shared.Editor.Services;
using Microsoft.WebTools.Languages.Shared.Editor.Text;
using Microsoft.WebTools.Languages.Shared.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure
{
    internal class DothtmlSuggestedActionsSource : ISuggestedActionsSource
    {
        /// <summary>
        /// A fixed GUID that TryGetTelemetryId always returns as this source's telemetry id.
        /// </summary>
        private static readonly System.Guid ObjectId = new System.Guid("6564DBF2-9D29-4204-84C6-D4B911C00B84");
        private readonly IThreadingService threadingService;
        public ITextView TextView { get; }
        public ITextBuffer TextBuffer { get; }
        public IEnumerable<IDothtmlSuggestedActionProvider> SuggestedActionProviders { get; }
        /// <summary>
        /// Null until OnDocumentReady runs. GetDocumentPosition reads it to locate the caret.
        /// </summary>
        private HtmlEditorTree HtmlTree { get; set; }

        public DothtmlSuggestedActionsSource(ITextView textView, ITextBuffer textBuffer, IThreadingService threadingService, IEnumerable<IDothtmlSuggestedActionProvider> suggestedActionProviders)
        {
            TextView = textView;
            TextBuffer = textBuffer;
            this.threadingService = threadingService;
            SuggestedActionProviders = suggestedActionProviders;
            // The callback runs once an HtmlEditorDocument is registered for this buffer.
            // Everything that depends on the HTML tree is wired up there, not in the constructor.
            ServiceManager.AdviseServiceAdded<HtmlEditorDocument>(textBuffer, OnDocumentReady);
        }

        public bool TryGetTelemetryId(out System.Guid telemetryId)
        {
            telemetryId = ObjectId;
            return true;
        }

        public event System.EventHandler<System.EventArgs> SuggestedActionsChanged;

        public IEnumerable<SuggestedActionSet> GetSuggestedActions(ISuggestedActionCategorySet requestedActionCategories, SnapshotSpan range, System.Threading.CancellationToken cancellationToken)
        {
            // The synchronous interface member blocks on the async version through the threading
            // service's RunBlocking.
            return threadingService.RunBlocking(async () => await GetSuggestedActionsAsync(requestedActionCategories, range, cancellationToken));
        }

        public async Task<IEnumerable<SuggestedActionSet>> GetSuggestedActionsAsync(
            ISuggestedActionCategorySet requestedActionCategories,
            SnapshotSpan range,
            System.Threading.CancellationToken cancellationToken)
        {
            using (Profiler.Track("GetSuggestedActionsAsync"))
            {
                // Cancellation is checked only here, before any tree lookup. Once the provider
                // loop starts, the token is not consulted again.
                if (cancellationToken.IsCancellationRequested)
                {
                    return Enumerable.Empty<SuggestedActionSet>();
                }

                var actionSets = new List<SuggestedActionSet>();

                var caretPosition = TextView.Caret.Position.BufferPosition.Position;
                // Both ends are inclusive, so for a range of 20 to 30 a caret at 30 still gets
                // actions. A caret outside the range returns an empty list.
                if (range.Start <= caretPosition && range.End >= caretPosition)
                {
                    ElementNode element;
                    AttributeNode attribute; // might be null

                    var positionType = GetDocumentPosition(caretPosition, out element, out attribute);


                    foreach (var provider in SuggestedActionProviders)
                    {
                        try
                        {
                            // A fresh context is built for each provider here, whereas
                            // HasSuggestedActionsAsync shares one context across all providers.
                            var suggestedActionContext = new SuggestedActionContext(TextView, TextBuffer, caretPosition, element, attribute, positionType, threadingService);
                            if (await provider.HasSuggestedActionsAsync(suggestedActionContext))
                            {
                                var suggestedActions = await provider.GetSuggestedActionsAsync(suggestedActionContext);
                                // The set applies to the start tag of the element under the caret,
                                // so the light bulb attaches to that tag.
                                var applicableTo = element.StartTag.ToSpan();
                                var suggestedActionSet = new SuggestedActionSet("Any", suggestedActions, null, SuggestedActionSetPriority.High, applicableTo);
                                actionSets.Add(suggestedActionSet);
                            }
                        }
                        catch (System.Exception e)
                        {
                            // A provider that throws is logged, and the loop moves on so the other
                            // providers can still contribute.
                            e.Log();
                        }
                    }

                }
                return actionSets;
            }

        }

        /// <summary>
        /// Stops at the first provider that reports actions. Unlike GetSuggestedActionsAsync, it
        /// does not check the range or the cancellation token before querying.
        /// </summary>
        public async Task<bool> HasSuggestedActionsAsync(ISuggestedActionCategorySet requestedActionCategories, SnapshotSpan range, System.Threading.CancellationToken cancellationToken)
        {
            using (Profiler.Track("HasSuggestedActionsAsync"))
            {
                var caretPosition = TextView.Caret.Position.BufferPosition.Position;

                ElementNode element;
                AttributeNode attribute; // might be null

                var positionType = GetDocumentPosition(caretPosition, out element, out attribute);

                var suggestedActionContext = new SuggestedActionContext(TextView, TextBuffer, caretPosition, element, attribute, positionType, threadingService);
                foreach (var provider in SuggestedActionProviders)
                {
                    try
                    {

                        if (await provider.HasSuggestedActionsAsync(suggestedActionContext))
                        {
                            return true;
                        }
                    }
                    catch (System.Exception e)
                    {
                        // A failing provider counts as having no actions, and the next provider is
                        // asked.
                        e.Log();
                    }

                }
                return false;
            }
        }

        /// <summary>
        /// Subscribes to HTML tree updates and caret moves so the editor re-queries suggested
        /// actions whenever either changes.
        /// </summary>
        private void OnDocumentReady(HtmlEditorDocument htmlEditorDocument)
        {
            HtmlTree = htmlEditorDocument.HtmlEditorTree;
            HtmlTree.UpdateCompleted += HtmlTreeOnUpdateCompleted;
            TextView.Caret.PositionChanged += OnCaretPositionChanged;


            // when the text view is disconnected, remove event hookup
            WebTextViewListenerEvents.TextViewDisconnected += OnTextViewDisconnected;
        }

        private void OnTextViewDisconnected(object sender, WebTextViewListenerEventArgs webTextViewListenerEventArgs)
        {
            // Only the disconnect of this source's own view and buffer pair triggers cleanup.
            if (webTextViewListenerEventArgs.TextBuffer != TextBuffer || webTextViewListenerEventArgs.TextView != TextView)
            {
                return;
            }

            // Removes all three handlers added in OnDocumentReady. This also drops the static
            // event's reference to this source.
            WebTextViewListenerEvents.TextViewDisconnected -= OnTextViewDisconnected;
            HtmlTree.UpdateCompleted -= HtmlTreeOnUpdateCompleted;
            TextView.Caret.PositionChanged -= OnCaretPositionChanged;
        }

        private void OnCaretPositionChanged(object sender, CaretPositionChangedEventArgs caretPositionChangedEventArgs)
        {
            RaiseSuggestedActionsChanged();
        }

        /// <summary>
        /// The event carries no data. Listeners respond by calling HasSuggestedActionsAsync or
        /// GetSuggestedActions again.
        /// </summary>
        private void RaiseSuggestedActionsChanged() => SuggestedActionsChanged?.Invoke(this, new System.EventArgs());

        private void HtmlTreeOnUpdateCompleted(object sender, HtmlTreeUpdatedEventArgs htmlTreeUpdatedEventArgs)
        {
            RaiseSuggestedActionsChanged();
        }

        /// <summary>
        /// Left empty because handlers are detached in OnTextViewDisconnected.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Takes a read lock on the tree under a fresh GUID reader id. It asks the root element for
        /// the position type at the caret, which also fills in the element and attribute, and then
        /// releases the lock with the same id.
        /// </summary>
        private HtmlPositionType GetDocumentPosition(int caretPosition, out ElementNode element, out AttributeNode attribute)
        {
            var readerIdentifier = System.Guid.NewGuid();
            var positionType = ((ElementNode)HtmlTree.AcquireReadLock(readerIdentifier)).GetPositionElement(caretPosition, out element, out attribute);
            HtmlTree.ReleaseReadLock(readerIdentifier);
            return positionType;
        }
    }
}
