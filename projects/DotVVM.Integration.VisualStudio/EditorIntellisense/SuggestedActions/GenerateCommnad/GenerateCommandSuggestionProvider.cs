/*
 * Offers the dothtml lightbulb a pair of generate-command actions, one void and one Task, when the
 * caret is in an attribute value, a license is present and GenerateCommandService accepts the
 * attribute. HasSuggestedActionsAsync and GetSuggestedActionsAsync run the same check, so the
 * service's lookups run once when the editor asks whether actions exist and again when it lists
 * them. Both actions share one action id and the same injected service.
 */
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.WebTools.Languages.Html.Tree.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class GenerateCommandSuggestionProvider : IDothtmlSuggestedActionProvider
    {
        private readonly GenerateCommandService generateCommandService;
        private readonly ILicenseFacade licenseFacade;

        /// <summary>
        /// One fixed id that is shared by both the void and the Task action.
        /// </summary>
        public Guid ActionId { get; } = new Guid("375EF1CE-10AA-4ACF-AB60-74D104F1945F");

        [ImportingConstructor]
        public GenerateCommandSuggestionProvider(GenerateCommandService generateCommandService, ILicenseFacade licenseFacade)
        {
            this.generateCommandService = generateCommandService;
            this.licenseFacade = licenseFacade;
        }

        private async Task<bool> CanApplyAsync(SuggestedActionContext suggestedActionContext)
        {
            // The && operator short-circuits, so the asynchronous service check runs only after
            // the position and license tests pass.
            return suggestedActionContext.PositionType == HtmlPositionType.AttributeValue && licenseFacade.IsLicensed && await generateCommandService.CanApplyAsync(suggestedActionContext.TextBuffer, suggestedActionContext.Element, suggestedActionContext.Attribute);
        }

        public Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            return CanApplyAsync(suggestedActionContext);
        }

        public async Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            if (await CanApplyAsync(suggestedActionContext))
            {
                // The two actions differ only in their title and in the CommandType they pass on,
                // which sets a void or Task return type.
                return new[]
                {
                    new GenerateCommandSuggestedAction(suggestedActionContext, "Generate void command for this event", ActionId,
                        generateCommandService, CommandType.VoidCommand),
                    new GenerateCommandSuggestedAction(suggestedActionContext, "Generate Task command for this event", ActionId,
                        generateCommandService, CommandType.TaskCommand)
                };
            }

            // Returns an empty array rather than null when no action applies.
            return new GenerateCommandSuggestedAction[0];
        }
    }
}
