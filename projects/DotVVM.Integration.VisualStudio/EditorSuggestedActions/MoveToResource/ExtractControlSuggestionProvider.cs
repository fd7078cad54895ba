/*
 * Offers a single Extract control suggestion in dothtml editors and is exported through MEF as a
 * suggested-action provider. Both methods check the license first, so unlicensed users get no
 * actions and a false answer. HasSuggestedActionsAsync also asks the controller whether it can
 * start on the current view, while GetSuggestedActionsAsync builds the action without that check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.EditorSuggestedActions.MoveToResource
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class ExtractControlSuggestionProvider : IDothtmlSuggestedActionProvider
    {
        private readonly ExtractControlController extractControlController;
        private readonly ILicenseFacade licenseFacade;

        [ImportingConstructor]
        public ExtractControlSuggestionProvider(ExtractControlController extractControlController, ILicenseFacade licenseFacade)
        {
            this.extractControlController = extractControlController;
            this.licenseFacade = licenseFacade;
        }

        /// <summary>
        /// The result is computed synchronously, so already completed tasks are returned instead of
        /// using an async method.
        /// </summary>
        public Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            if (!licenseFacade.IsLicensed)
            {
                return Task.FromResult(Enumerable.Empty<ISuggestedAction>());
            }

            return Task.FromResult(
                new ISuggestedAction[] { new ExtractControlSuggestedAction(suggestedActionContext, extractControlController, "Extract control...", new Guid("59F7930F-8C5A-4BE8-BC89-62E2F82E6C1C")) }
                .AsEnumerable());
        }

        public async Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            // The && short-circuits, so CanStartAsync is never awaited for unlicensed users.
            return licenseFacade.IsLicensed &&
                   await extractControlController.CanStartAsync(suggestedActionContext.TextView);
        }
    }
}
