/*
 * Plugs the missing-command fix into the dothtml suggested-actions pipeline as an exported
 * IDothtmlSuggestedActionProvider. It gates on the license and then on the service's applicability
 * check, and only then produces a Task variant and a void variant of the fix. Each query rebuilds
 * everything from the buffer, so HasSuggestedActionsAsync and GetSuggestedActionsAsync each run
 * the full check separately.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingCommandFix
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class FixMissingCommandBindingSuggestionProvider : IDothtmlSuggestedActionProvider
    {
        private readonly FixMissingCommandBindingService fixCommandBindingService;
        private readonly ILicenseFacade licenseFacade;

        [ImportingConstructor]
        public FixMissingCommandBindingSuggestionProvider(FixMissingCommandBindingService fixCommandBindingService, ILicenseFacade licenseFacade)
        {
            this.fixCommandBindingService = fixCommandBindingService;
            this.licenseFacade = licenseFacade;
        }

        public async Task<bool> CanApplyAsync(SuggestedActionContext suggestedActionContext)
        {
            // The license is tested first, so the design-time analysis in the service runs only
            // when IsLicensed is true.
            bool canApply = licenseFacade.IsLicensed;
            if (canApply)
            {
                canApply = await fixCommandBindingService.CanApplyAsync(suggestedActionContext.TextBuffer, suggestedActionContext.CaretPosition);
            }
            return canApply;
        }

        public async Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            return await CanApplyAsync(suggestedActionContext);
        }

        public async Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            if (await CanApplyAsync(suggestedActionContext))
            {
                return await GetProvidedFixesAsync(suggestedActionContext);
            }

            // An empty array, not null, is returned when the fix does not apply.
            return new ISuggestedAction[] { };
        }

        /// <summary>
        /// Both descriptions are computed before the actions are built. The display names are fixed
        /// strings, while each display text shows the generated signature and the target class.
        /// </summary>
        private async Task<IEnumerable<ISuggestedAction>> GetProvidedFixesAsync(SuggestedActionContext suggestedActionContext)
        {
            var methodName = await fixCommandBindingService.GetActionDescriptionAsync(suggestedActionContext.TextBuffer, suggestedActionContext.CaretPosition, CommandType.TaskCommand);
            var voidMethodName = await fixCommandBindingService.GetActionDescriptionAsync(suggestedActionContext.TextBuffer, suggestedActionContext.CaretPosition, CommandType.VoidCommand);

            // The Task variant is listed before the void variant, and both share the same service
            // instance and suggestion context.
            return new ISuggestedAction[]
            {
                 new FixMissingCommandBindingSuggestedAction(suggestedActionContext,
                     "Generate Task command", methodName, new Guid("8CB5C00E-9C6A-4F26-80B9-C0323ED632B0"), fixCommandBindingService, CommandType.TaskCommand),
                 new FixMissingCommandBindingSuggestedAction(suggestedActionContext, "Generate void command", voidMethodName, new Guid("8CB5C00E-9C6A-4F26-80B9-C0323ED632B0"), fixCommandBindingService, CommandType.VoidCommand)
            };
        }
    }
}
