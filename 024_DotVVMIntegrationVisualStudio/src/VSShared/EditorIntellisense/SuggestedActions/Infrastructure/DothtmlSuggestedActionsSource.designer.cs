using System;
using Microsoft.Html.Core.Tree;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.Web.Core.Text;
using Microsoft.Web.Editor.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.Html.Editor.Document;
using Microsoft.Html.Editor.Tree;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Editor.Services;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure
{
    internal class DothtmlSuggestedActionsSource : ISuggestedActionsSource, ITelemetryIdProvider<Guid>
    {
        private static readonly Guid ObjectId = new Guid("6564DBF2-9D29-4204-84C6-D4B911C00B84");

        public ITextView TextView { get; }
        public ITextBuffer TextBuffer { get; }
        public IEnumerable<IDothtmlSuggestedActionProvider> SuggestedActionProviders { get; }
        private HtmlEditorTree HtmlTree { get; set; }

        public event EventHandler<EventArgs> SuggestedActionsChanged;

        public DothtmlSuggestedActionsSource(ITextView textView,
            ITextBuffer textBuffer, IEnumerable<IDothtmlSuggestedActionProvider> suggestedActionProviders)
        {
            TextView = textView;
            TextBuffer = textBuffer;
            SuggestedActionProviders = suggestedActionProviders;
            ServiceManager.AdviseServiceAdded<HtmlEditorDocument>(textBuffer, OnDocumentReady);
        }

        public bool TryGetTelemetryId(out Guid telemetryId)
        {
            telemetryId = ObjectId;
            return true;
        }

        public IEnumerable<SuggestedActionSet> GetSuggestedActions(ISuggestedActionCategorySet requestedActionCategories,
            SnapshotSpan range, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return Enumerable.Empty<SuggestedActionSet>();

            var actionSets = new List<SuggestedActionSet>();
            var caretPosition = TextView.Caret.Position.BufferPosition.Position;
            if (range.Start <= caretPosition && range.End >= caretPosition)
            {
                ElementNode element;
                AttributeNode attribute;
                HtmlPositionType positionType = GetDocumentPosition(caretPosition, out element, out attribute);
                foreach (var provider in SuggestedActionProviders)
                {
                    try
                    {
                        if (provider.HasSuggestedActions(TextView, TextBuffer, caretPosition, element, attribute, positionType))
                        {
                            var actions = provider.GetSuggestedActions(TextView, TextBuffer, caretPosition, element,
                                attribute, positionType);
                            var span = element.StartTag.ToSpan();
                            var suggestedActionSet = new SuggestedActionSet(actions,
                                SuggestedActionSetPriority.High, span);
                            actionSets.Add(suggestedActionSet);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Log();
                    }
                }
            }

            return actionSets;
        }

        public Task<bool> HasSuggestedActionsAsync(ISuggestedActionCategorySet requestedActionCategories,
            SnapshotSpan range, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                var caretPosition = TextView.Caret.Position.BufferPosition.Position;
                ElementNode element;
                AttributeNode attribute;
                var positionType = GetDocumentPosition(caretPosition, out element, out attribute);
                return SuggestedActionProviders.Any(p =>
                {
                    try
                    {
                        return p.HasSuggestedActions(TextView, TextBuffer, caretPosition, element, attribute, positionType);
                    }
                    catch (Exception ex)
                    {
                        ex.Log();
                        return false;
                    }
                });
            }, cancellationToken);
        }

        private void OnDocumentReady(HtmlEditorDocument htmlEditorDocument)
        {
            HtmlTree = htmlEditorDocument.HtmlEditorTree;
            HtmlTree.UpdateCompleted += HtmlTreeOnUpdateCompleted;
            TextView.Caret.PositionChanged += OnCaretPositionChanged;
            WebTextViewListenerEvents.TextViewDisconnected += OnTextViewDisconnected;
        }

        private void OnTextViewDisconnected(object sender, WebTextViewListenerEventArgs webTextViewListenerEventArgs)
        {
            if (webTextViewListenerEventArgs.TextBuffer != TextBuffer ||
                webTextViewListenerEventArgs.TextView != TextView) return;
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

        private HtmlPositionType GetDocumentPosition(int caretPosition, out ElementNode element, out AttributeNode attribute)
        {
            var readerGuid = Guid.NewGuid();
            var root = HtmlTree.AcquireReadLock(readerGuid);
            var htmlPosition = root.GetPositionElement(caretPosition, out element, out attribute);
            HtmlTree.ReleaseReadLock(readerGuid);

            return htmlPosition;
        }
    }
}
