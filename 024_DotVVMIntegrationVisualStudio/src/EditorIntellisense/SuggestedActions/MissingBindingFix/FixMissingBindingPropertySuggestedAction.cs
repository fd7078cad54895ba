/*
 * A light-bulb action that passes its captured text view, buffer, element, attribute and caret
 * position to FixMissingBindingPropertyService, both for its label and for running the fix.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingBindingFix
{
    public class FixMissingBindingPropertySuggestedAction : BaseHtmlSuggestedAction
    {
        public FixMissingBindingPropertyService FixMissingBindingService { get; }

        public FixMissingBindingPropertySuggestedAction(ITextView textView, ITextBuffer textBuffer, ElementNode element, AttributeNode attribute, int caretPosition, string displayName, Guid actionId, FixMissingBindingPropertyService fixMissingBindingService) : base(textView, textBuffer, element, attribute, caretPosition, displayName, actionId)
        {
            FixMissingBindingService = fixMissingBindingService;
        }

        public override ImageMoniker IconMoniker => KnownMonikers.Repair;

        /// <summary>
        /// Every read of the label makes the service resolve the binding again, giving text such as
        /// "Create property string Street in class CustomerDTO".
        /// </summary>
        public override string DisplayText => $"Create property {PropertySignature} in class {ClassName}";

        private string PropertySignature => FixMissingBindingService.GetPropertySignature(TextBuffer, CaretPosition, Attribute);

        private string ClassName => FixMissingBindingService.GetClassName(TextBuffer, CaretPosition);

        /// <summary>
        /// The cancellation token is not passed on; the fix runs against the caret position
        /// captured when the action was created.
        /// </summary>
        public override async Task InvokeAsync(CancellationToken cancellationToken)
        {
            await (FixMissingBindingService.PerformFix(TextView, TextBuffer, Element, Attribute, CaretPosition));
        }
    }
}
