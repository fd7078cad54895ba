/*
 * Offers light-bulb actions in dothtml markup that generate a command for an event attribute. The
 * MEF-exported provider plugs into the shared suggested-action base class, which passes in the
 * caret position, element, attribute and position type. The availability check and the action list
 * both go through the same CanApply test, so they agree. When it applies, two actions with the
 * same action id are produced, one for a void command and one for a Task command, and both hand
 * the work to the imported GenerateCommandService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    internal class GenerateCommandSuggestionProvider : DothtmlSuggestedActionProviderBase
    {
        /// <summary>
        /// Fixed GUID shared by both generated actions.
        /// </summary>
        public Guid ActionId { get; } = new Guid("375EF1CE-10AA-4ACF-AB60-74D104F1945F");
        private readonly GenerateCommandService generateCommandService;
        private readonly ILicenseFacade licenseFacade;

        [ImportingConstructor]
        public GenerateCommandSuggestionProvider(GenerateCommandService generateCommandService, ILicenseFacade licenseFacade)
        {
            this.generateCommandService = generateCommandService;
            this.licenseFacade = licenseFacade;
        }

        protected override bool HasSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            return CanApply(textView, textBuffer, caretPosition, element, attribute, positionType);
        }

        private bool CanApply(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            // Short-circuits in order: the caret must be in an attribute value and a license must
            // be present before GenerateCommandService.CanApply is called.
            return positionType == HtmlPositionType.AttributeValue && licenseFacade.IsLicensed && generateCommandService.CanApply(textView, textBuffer, caretPosition, element, attribute, positionType);
        }

        protected override IEnumerable<ISuggestedAction> GetSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            if (CanApply(textView, textBuffer, caretPosition, element, attribute, positionType))
            {
                // Because of yield return, the two actions are created only as the caller
                // enumerates, void first and then Task.
                yield return new GenerateCommandSuggestedAction(textView, textBuffer, element, attribute, caretPosition, "Generate void command for this event", ActionId, generateCommandService, CommandType.VoidCommand);
                yield return new GenerateCommandSuggestedAction(textView, textBuffer, element, attribute, caretPosition, "Generate Task command for this event", ActionId, generateCommandService, CommandType.TaskCommand);
            }
        }
    }
}
