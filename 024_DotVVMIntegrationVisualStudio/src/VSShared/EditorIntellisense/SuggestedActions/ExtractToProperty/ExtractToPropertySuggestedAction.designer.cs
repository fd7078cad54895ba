using System;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.Web.Editor.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.ExtractToProperty
{
    public class ExtractToPropertySuggestedAction : BaseHtmlSuggestedAction
    {
        public ExtractToPropertyService ExtractToPropertyService { get; }
        public ExtractToPropertySuggestedAction(
            ExtractToPropertyService extractToPropertyService,
            ITextView textView,
            ITextBuffer textBuffer,
            ElementNode element,
            AttributeNode attribute,
            int caretPosition, string displayName, Guid actionId) :
            base(textView, textBuffer, element, attribute, caretPosition, displayName, actionId)
        {
            ExtractToPropertyService = extractToPropertyService;
        }

        public override ImageMoniker IconMoniker => KnownMonikers.AddProperty;

        public override async Task InvokeAsync(CancellationToken cancellationToken)
        {
            await ExtractToPropertyService.ExtractToProperty(TextBuffer, Element, Attribute);
        }
    }
}
