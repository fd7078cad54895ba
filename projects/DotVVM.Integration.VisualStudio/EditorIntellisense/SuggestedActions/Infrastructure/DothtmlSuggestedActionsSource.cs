/*
 * Offers light-bulb suggested actions in dothtml documents by asking each imported
 * IDothtmlSuggestedActionProvider about the element and attribute under the caret. The HTML editor
 * tree becomes available only once ServiceManager reports the HtmlEditorDocument. From then on,
 * tree updates and caret moves raise SuggestedActionsChanged so the editor asks again. Position
 * lookups read the tree under a read lock. A failing provider is logged and skipped, so the others
 * still contribute. Event subscriptions are undone when the web text view listener reports this
 * view and buffer disconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.ProjectSystem;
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

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure
{
    internal class DothtmlSuggestedActionsSource : ISuggestedActionsSource
    {
        /// <summary>
        /// Fixed identity returned as the telemetry id.
        /// </summary>
        private static readonly Guid ObjectId = new Guid("6564DBF2-9D29-4204-84C6-D4B911C00B84");

        private readonly IThreadingService threadingService;
        public ITextView TextView { get; }

        public ITextBuffer TextBuffer { get; }

        public IEnumerable<IDothtmlSuggestedActionProvider> SuggestedActionProviders { get; }

        /// <summary>
        /// Set only in OnDocumentReady; GetDocumentPosition needs it, so actions can only be
        /// computed after the document is ready.
        /// </summary>
        private HtmlEditorTree HtmlTree { get; set; }


        public DothtmlSuggestedActionsSource(
            ITextView textView,
            ITextBuffer textBuffer,
            IThreadingService threadingService,
            IEnumerable<IDothtmlSuggestedActionProvider> suggestedActionProviders)
        {
            TextView = textView;
            TextBuffer = textBuffer;
            this.threadingService = threadingService;
            SuggestedActionProviders = suggestedActionProviders;

            // OnDocumentReady runs once the HtmlEditorDocument exists for this buffer, which wires
            // up the tree and caret events.
            ServiceManager.AdviseServiceAdded<HtmlEditorDocument>(textBuffer, OnDocumentReady);
        }

        public event EventHandler<EventArgs>? SuggestedActionsChanged;

        #region ITelemetryId

        public bool TryGetTelemetryId(out Guid telemetryId)
        {
            telemetryId = ObjectId;
            return true;
        }

        #endregion

        /// <summary>
        /// Synchronous entry point that blocks on the async version through the threading service.
        /// </summary>
        public IEnumerable<SuggestedActionSet> GetSuggestedActions(ISuggestedActionCategorySet requestedActionCategories, SnapshotSpan range, CancellationToken cancellationToken)
        {
            return threadingService.RunBlocking(async () => await GetSuggestedActionsAsync(requestedActionCategories, range, cancellationToken));
        }

        public async Task<IEnumerable<SuggestedActionSet>> GetSuggestedActionsAsync(ISuggestedActionCategorySet requestedActionCategories, SnapshotSpan range, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Enumerable.Empty<SuggestedActionSet>();
            }

            var actionSets = new List<SuggestedActionSet>();
            var position = TextView.Caret.Position.BufferPosition.Position;
            // Actions are gathered only when the caret lies inside the requested range, ends
            // included; otherwise the list is empty.
            if (range.Start <= position && range.End >= position)
            {
                var positionType = GetDocumentPosition(position, out var element, out var attribute);
                foreach (var suggestedActionProvider in SuggestedActionProviders)
                {
                    try
                    {
                        // Each provider gets its own context built from the same caret position,
                        // element and attribute.
                        var suggestedActionContext = new SuggestedActionContext(TextView, TextBuffer, position, element, attribute, positionType, threadingService);
                        if (await suggestedActionProvider.HasSuggestedActionsAsync(suggestedActionContext))
                        {
                            var suggestedActions = await suggestedActionProvider.GetSuggestedActionsAsync(suggestedActionContext);
                            // Every action set applies to the start tag of the element under the
                            // caret.
                            var applicableSpan = element.StartTag.ToSpan();
                            var actionSet = new SuggestedActionSet("Any", suggestedActions, null, SuggestedActionSetPriority.High, applicableSpan);
                            actionSets.Add(actionSet);
                        }
                    }
                    catch (Exception e)
                    {
                        e.Log();
                    }
                }
            }
            return actionSets;
        }

        /// <summary>
        /// Answers from the caret alone, without checking the range, and returns true as soon as
        /// one provider reports actions; a throwing provider is logged and counted as having none.
        /// </summary>
        public async Task<bool> HasSuggestedActionsAsync(ISuggestedActionCategorySet requestedActionCategories, SnapshotSpan range, CancellationToken cancellationToken)
        {
            var position = TextView.Caret.Position.BufferPosition.Position;
            var positionType = GetDocumentPosition(position, out var element, out var attribute);
            var suggestedActionContext = new SuggestedActionContext(TextView, TextBuffer, position, element, attribute, positionType, threadingService);
            foreach (var suggestedActionProvider in SuggestedActionProviders)
            {
                try
                {
                    if (await suggestedActionProvider.HasSuggestedActionsAsync(suggestedActionContext))
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    e.Log();
                }
            }
            return false;
        }

        /// <summary>
        /// Hooks tree updates and caret moves, so the light bulb is refreshed whenever either
        /// changes.
        /// </summary>
        private void OnDocumentReady(HtmlEditorDocument htmlEditorDocument)
        {
            HtmlTree = htmlEditorDocument.HtmlEditorTree;
            HtmlTree.UpdateCompleted += HtmlTreeOnUpdateCompleted;
            TextView.Caret.PositionChanged += OnCaretPositionChanged;

            // event handler is removed when textview is disconnected
            WebTextViewListenerEvents.TextViewDisconnected += OnTextViewDisconnected;
        }

        /// <summary>
        /// TextViewDisconnected fires for every web text view, so only the event for this view and
        /// buffer pair unhooks the handlers.
        /// </summary>
        private void OnTextViewDisconnected(object sender, WebTextViewListenerEventArgs webTextViewListenerEventArgs)
        {
            if (!ReferenceEquals(webTextViewListenerEventArgs.TextBuffer, TextBuffer) || !ReferenceEquals(webTextViewListenerEventArgs.TextView, TextView))
                return;

            WebTextViewListenerEvents.TextViewDisconnected -= OnTextViewDisconnected;
            HtmlTree.UpdateCompleted -= HtmlTreeOnUpdateCompleted;
            TextView.Caret.PositionChanged -= OnCaretPositionChanged;
        }

        private void OnCaretPositionChanged(object sender, CaretPositionChangedEventArgs caretPositionChangedEventArgs)
        {
            RaiseSuggestedActionsChanged();
        }

        private void RaiseSuggestedActionsChanged()
        {
            SuggestedActionsChanged?.Invoke(this, new EventArgs());
        }

        private void HtmlTreeOnUpdateCompleted(object sender, HtmlTreeUpdatedEventArgs htmlTreeUpdatedEventArgs)
        {
            RaiseSuggestedActionsChanged();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Acquires the read lock under a new Guid and releases it with the same Guid; element and
        /// attribute come from the tree's position lookup.
        /// </summary>
        private HtmlPositionType GetDocumentPosition(int caretPosition, out ElementNode element, out AttributeNode attribute)
        {
            var treeId = Guid.NewGuid();
            var treeRoot = HtmlTree.AcquireReadLock(treeId);
            var positionType = treeRoot.GetPositionElement(caretPosition, out element, out attribute);
            HtmlTree.ReleaseReadLock(treeId);
            return positionType;
        }

    }
}
