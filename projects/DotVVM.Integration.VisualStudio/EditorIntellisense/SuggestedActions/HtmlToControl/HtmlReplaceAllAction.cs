/*
 * Applies a batch of replacement suggestions to the text buffer as one action. Every suggestion is
 * rendered with the same prefix through ToFullString and written into a single ITextEdit inside
 * one undo context, so the batch appears, and is undone, as one step. Spans given to the edit
 * refer to the snapshot the edit was created from, so earlier replacements do not shift the
 * positions of later ones.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    public class HtmlReplaceAllAction : BaseHtmlSuggestedAction
    {
        private readonly IUndoContextService undoContextService;
        private readonly IEnumerable<HtmlReplacementSuggestion> suggestions;
        private readonly string prefix;

        public HtmlReplaceAllAction(
            DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure.SuggestedActionContext suggestedActionContext,
            string displayName,
            System.Guid actionId,
            IEnumerable<HtmlReplacementSuggestion> suggestions,
            IUndoContextService undoContextService,
            string prefix)
            : base(suggestedActionContext, displayName, actionId)
        {
            this.suggestions = suggestions;
            this.undoContextService = undoContextService;
            this.prefix = prefix;
        }

        /// <summary>
        /// The replaced span starts at the element's start, and its length is that of the element's
        /// outer text after trimming whitespace at both ends.
        /// </summary>
        protected void Replace(HtmlReplacementSuggestion suggestion, string newElement, ITextEdit edit)
        {
            // Replace the whole element.
            var insertSpan = suggestion.Element.GetText(suggestion.Element.OuterRange).Trim().Length;
            var interval = Span.FromBounds(suggestion.Element.Start, suggestion.Element.Start + insertSpan);
            edit.Replace(interval, newElement);
        }

        public override Task InvokeAsync(CancellationToken cancellationToken)
        {
            const string undoText = "Replace all elements";
            using (undoContextService.Create(undoText))
            {
                using (var edit = SuggestedActionContext.TextBuffer.CreateEdit())
                {
                    foreach (var suggestion in suggestions)
                    {
                        var newText = suggestion.ToFullString(prefix);
                        Replace(suggestion, newText, edit);
                    }
                    // Applied once after the loop; if an exception interrupts the loop, the edit
                    // is disposed without being applied and the buffer stays unchanged.
                    edit.Apply();
                }
            }

            // All work is synchronous, so the returned task is already complete.
            return Task.CompletedTask;
        }
    }
}
