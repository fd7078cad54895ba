/*
 * Replaces several elements in one step. For each suggestion it renders control markup with the
 * shared prefix and queues a replacement in a single ITextEdit. The edit is applied once, inside
 * an undo context named "Replace all elements", so a single undo reverts the whole batch.
 */
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ProjectSystem;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    public class HtmlReplaceAllAction : BaseHtmlSuggestedAction
    {
        /// <summary>
        /// Every suggestion's positions refer to the snapshot the edit is created from; ITextEdit
        /// interprets its spans against that snapshot, so earlier replacements do not shift later
        /// ones.
        /// </summary>
        private readonly IEnumerable<HtmlReplacementSuggestion> suggestions;
        private readonly IUndoContextService undoContextService;
        private readonly string prefix;

        #region construction

        public HtmlReplaceAllAction(ITextView textView, ITextBuffer textBuffer, ElementNode element, AttributeNode attributesNode,
            int caretPosition, string displayName, 
            Guid actionId,
            IEnumerable<HtmlReplacementSuggestion> suggestions, 
            IUndoContextService undoContextService, string prefix)
            :base(textView, textBuffer, element, attributesNode, caretPosition, displayName, actionId)
        {
            this.suggestions = suggestions;
            this.undoContextService = undoContextService;
            this.prefix = prefix;
        }

        #endregion construction

        /// <summary>
        /// The span starts at the element and uses the trimmed outer text's length, so surrounding
        /// whitespace is kept; for example, 22 characters with 2 trailing spaces replace 20.
        /// ReplacementSpan is not consulted here.
        /// </summary>
        protected void Replace(HtmlReplacementSuggestion suggestion, string newElement, ITextEdit edit)
        {
            int originalLength = suggestion.Element.GetText(suggestion.Element.OuterRange).Trim().Length;
            Span newSpan = Span.FromBounds(suggestion.Element.Start, suggestion.Element.Start + originalLength);
            edit.Replace(newSpan, newElement);
        }

        public override Task InvokeAsync(CancellationToken cancellationToken)
        {
            using (undoContextService.Create("Replace all elements"))
            {
                using (var edit = TextBuffer.CreateEdit())
                {
                    foreach (var suggestion in suggestions)
                    {
                        var newElement = suggestion.ToFullString(prefix);
                        Replace(suggestion, newElement, edit);
                    }
                    // Apply runs once, after all replacements are queued, so the buffer changes in
                    // a single version.
                    edit.Apply();
                }
            }
            // All work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
