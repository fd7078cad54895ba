/*
 * Offers a light-bulb action that turns an element with an explicit end tag and only whitespace
 * inside into a self-closing tag. CanApply holds the rule and is shared by both entry points. The
 * nested action rewrites the text from the start tag's closing `>` through the end tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Caching;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Tree;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    [Name("Empty Element to Selfclosing element Action Provider")]
    public class SelfclosingElementSuggestedActionProvider : IDothtmlSuggestedActionProvider
    {
        public Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            // Returns a single action when the element qualifies, otherwise an empty sequence.
            if (CanApply(suggestedActionContext.Element))
            {
                return Task.FromResult<IEnumerable<ISuggestedAction>>(new[] {new MakeElementSelfClosingAction(suggestedActionContext)});
            }
            return Task.FromResult(Enumerable.Empty<ISuggestedAction>());
        }

        public Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            return Task.FromResult(CanApply(suggestedActionContext.Element));
        }

        private bool CanApply(ElementNode element)
        {
            // The element must exist, have a separate end tag, not already be self-closing, and
            // contain only whitespace. All() is true on empty text, so `<div></div>` qualifies as
            // well.
            return element != null && element.EndTag != null && !element.IsSelfClosing() && element.TextProvider.GetTextSafe(element.InnerRange.Start, element.InnerRange.Length).All(char.IsWhiteSpace);
        }

        private class MakeElementSelfClosingAction : BaseHtmlSuggestedAction
        {
            /// <summary>
            /// A fixed id shared by all instances, used both for telemetry and equality.
            /// </summary>
            private static readonly Guid actionId = new Guid("AF3CA9D2-A798-4ECE-B7A6-7DD057076DCE");

            public MakeElementSelfClosingAction(SuggestedActionContext suggestedActionContext)
                : base(suggestedActionContext,
                    "Make element self closing."
                    , actionId)
            {
            }

            /// <summary>
            /// Shows the markup-tag icon instead of the base class's empty moniker.
            /// </summary>
            public override ImageMoniker IconMoniker => KnownMonikers.MarkupTag;

            public override Task InvokeAsync(System.Threading.CancellationToken cancellationToken)
            {
                var element = SuggestedActionContext.Element;

                // StartTag.End - 1 is the start tag's `>`. For `<div class="a">  </div>`,
                // everything from that `>` to the end of `</div>` becomes " />", giving `<div
                // class="a" />`. The whitespace content is discarded.
                SuggestedActionContext.TextBuffer.Replace(Span.FromBounds(element.StartTag.End - 1, element.EndTag.End), " />");
                return Task.CompletedTask;
            }
        }
    }
}
