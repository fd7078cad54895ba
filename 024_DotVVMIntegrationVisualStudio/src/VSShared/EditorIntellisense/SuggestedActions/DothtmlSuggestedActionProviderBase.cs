/*
 * Base for dothtml suggested-action providers that runs the subclass's dependency setup lazily,
 * once, before the first query of either kind. Both public methods call EnsureInjected and then
 * pass the same arguments to the abstract Core method the subclass implements. Subclasses can
 * therefore rely on InjectDependencies having run by the time HasSuggestedActionsCore or
 * GetSuggestedActionsCore is called.
 */
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions
{
    public abstract class DothtmlSuggestedActionProviderBase : IDothtmlSuggestedActionProvider
    {
        private bool isInjected = false;

        public bool HasSuggestedActions(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            EnsureInjected();
            return HasSuggestedActionsCore(textView, textBuffer, caretPosition, element, attribute, positionType);
        }

        public IEnumerable<ISuggestedAction> GetSuggestedActions(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            EnsureInjected();
            return GetSuggestedActionsCore(textView, textBuffer, caretPosition, element, attribute, positionType);
        }

        private void EnsureInjected()
        {
            if (!this.isInjected)
            {
                this.InjectDependencies();
                // The flag is set only after InjectDependencies returns, so if it throws, the next
                // call tries the injection again.
                this.isInjected = true;
            }
        }

        /// <summary>
        /// Empty by default. An override runs once, before the first Core call.
        /// </summary>
        protected virtual void InjectDependencies()
        {
        }

        protected abstract bool HasSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType);

        protected abstract IEnumerable<ISuggestedAction> GetSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType);
    }
}
