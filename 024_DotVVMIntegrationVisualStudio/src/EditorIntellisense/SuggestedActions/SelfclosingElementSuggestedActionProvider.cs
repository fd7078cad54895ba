/*
 * Offers an action that rewrites an element with only whitespace between an explicit start tag and
 * end tag into its self-closing form. CanApply decides availability for both the check and the
 * action list. The nested action edits the buffer directly and offers no preview.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.Html.Core.Tree.Utility;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    [Name("Empty Element to Selfclosing element Action Provider")]
	public class SelfclosingElementSuggestedActionProvider : DothtmlSuggestedActionProviderBase
	{
	    private bool showPermitted;

        protected override System.Collections.Generic.IEnumerable<ISuggestedAction>  GetSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            if (CanApply(element))
                return new ISuggestedAction[] {new MakeElementSelfClosingAction(textView, textBuffer, element, attribute, caretPosition)};

            return Enumerable.Empty<ISuggestedAction>();
        }

        protected override bool HasSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            return this.CanApply(element);
        }

        /// <summary>
        /// Requires a non-null element that is not already self-closing, has an end tag, and has
        /// all-whitespace inner text. An empty inner range passes, since All is true when there are
        /// no characters.
        /// </summary>
        private bool CanApply(ElementNode element)
		{
            return element != null
                   && !element.IsSelfClosing()
                   && element.TextProvider.GetText(element.InnerRange).All(char.IsWhiteSpace)
                   && element.EndTag != null;
        }

        private class MakeElementSelfClosingAction : BaseHtmlSuggestedAction
        {
            static readonly Guid actionId = new Guid("AF3CA9D2-A798-4ECE-B7A6-7DD057076DCE");

            public MakeElementSelfClosingAction(ITextView textView, ITextBuffer textBuffer, ElementNode elementNode, AttributeNode attributesNode, int caretPosition)
                : base(textView, textBuffer, elementNode, attributesNode, caretPosition, "Make element self closing.", actionId)
            {

            }

            /// <summary>
            /// Shows the markup tag icon next to the action in the light bulb menu.
            /// </summary>
            public override ImageMoniker IconMoniker
            {
                get { return KnownMonikers.MarkupTag; }
            }

            public override System.Threading.Tasks.Task InvokeAsync(System.Threading.CancellationToken cancellationToken)
            {
                var element = this.Element;

                // Replaces from the closing > of the start tag through the end of the end tag with
                // " />". For <p></p>, the start tag ends at 3 and the end tag at 7, so span 2..7
                // becomes " />", giving <p />; any inner whitespace is removed with it.
                TextBuffer.Replace(Span.FromBounds(element.StartTag.End - 1, element.EndTag.End), " />");
                return System.Threading.Tasks.Task.CompletedTask;
            }
        }
	}
}
