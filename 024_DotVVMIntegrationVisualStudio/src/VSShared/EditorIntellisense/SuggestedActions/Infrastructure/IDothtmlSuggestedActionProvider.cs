/*
 * Supplies editor suggested actions for a dothtml position, given by view, buffer, caret offset,
 * element, attribute and position type.
 */
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure
{
    public interface IDothtmlSuggestedActionProvider
    {
        /// <summary>
        /// Receives the same arguments as GetSuggestedActions, so a caller can ask whether actions
        /// exist before building them.
        /// </summary>
        bool HasSuggestedActions(ITextView textView, ITextBuffer textBuffer, int caretPosition,
            ElementNode element, AttributeNode attribute, HtmlPositionType positionType);

        IEnumerable<ISuggestedAction> GetSuggestedActions(ITextView textView, ITextBuffer textBuffer, int caretPosition,
            ElementNode element, AttributeNode attribute, HtmlPositionType positionType);
    }
}
