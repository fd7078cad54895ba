/*
 * Adds the missing-command quick fix to the dothtml editor's light bulb, exported to MEF as an
 * IDothtmlSuggestedActionProvider. The presence check and the action list both require a license
 * and the service's CanApply, so without a license the fix is not offered. When both pass, two
 * actions are produced for the same caret: one generates a Task-returning method and one generates
 * a void method.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingCommandFix
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class FixMissingCommandBindingSuggestionProvider : DothtmlSuggestedActionProviderBase
    {
        private readonly FixMissingCommandBindingService fixCommandBindingService;
        private readonly ILicenseFacade licenseFacade;

        [ImportingConstructor]
        public FixMissingCommandBindingSuggestionProvider(
            FixMissingCommandBindingService fixCommandBindingService, ILicenseFacade licenseFacade)
        {
            this.fixCommandBindingService = fixCommandBindingService;
            this.licenseFacade = licenseFacade;
        }

        public bool CanApply(ITextView textView, ITextBuffer textBuffer,
            int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        { 
            // The license check comes first, and the && skips the service's markup analysis when
            // the check fails.
            return licenseFacade.IsLicensed &&
                   fixCommandBindingService.CanApply(textView, textBuffer, caretPosition, element, attribute,
                       positionType);
        }

        protected override bool HasSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer,
            int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            return CanApply(textView, textBuffer, caretPosition, element, attribute, positionType);
        }

        protected override IEnumerable<ISuggestedAction> GetSuggestedActionsCore(ITextView textView,
            ITextBuffer textBuffer,
            int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            // Because this is an iterator, the check runs only when enumeration starts; if it
            // fails, the sequence is empty.
            if (CanApply(textView, textBuffer, caretPosition, element, attribute, positionType))
            {
                //Task
                yield return new FixMissingCommandBindingSuggestedAction(textView, textBuffer, element, attribute, caretPosition,
                    "Generate Task command", new System.Guid("8CB5C00E-9C6A-4F26-80B9-C0323ED632B0"), fixCommandBindingService, CommandType.TaskCommand);
                
                //Void
                yield return new FixMissingCommandBindingSuggestedAction(textView, textBuffer, element,attribute, caretPosition,
                    "Generate void command", new System.Guid("8CB5C00E-9C6A-4F26-80B9-C0323ED632B0"), fixCommandBindingService, CommandType.VoidCommand);
            }
        }
    }
}
