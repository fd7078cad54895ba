/*
 * Offers a single Move text to resource file suggestion for dothtml editors and is exported
 * through MEF as a suggested-action provider. Both methods consult the license first, yielding no
 * actions or false for unlicensed users. Only HasSuggestedActionsAsync asks the controller whether
 * it can start on the view; GetSuggestedActionsAsync creates the action unconditionally once
 * licensed.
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
using Microsoft.VisualStudio.Text;
using DotVVM.Integration.VisualStudio.MoveToResources;

namespace DotVVM.Integration.VisualStudio.EditorSuggestedActions.MoveToResource
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class MoveToResourceSuggestionProvider : IDothtmlSuggestedActionProvider
    {
        private readonly MoveToResourcesController moveToResourcesController;
        private readonly ILicenseFacade licenseFacade;

        [ImportingConstructor]
        public MoveToResourceSuggestionProvider(MoveToResourcesController moveToResourcesController, ILicenseFacade licenseFacade)
        {
            this.moveToResourcesController = moveToResourcesController;
            this.licenseFacade = licenseFacade;
        }

        /// <summary>
        /// Nothing here awaits, so already completed tasks are returned.
        /// </summary>
        public Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            if (!licenseFacade.IsLicensed)
            {
                return Task.FromResult(Enumerable.Empty<ISuggestedAction>());
            }

            return Task.FromResult(
                new ISuggestedAction[] { new MoveToResourceSuggestedAction(suggestedActionContext, moveToResourcesController, "Move text to resource file", new Guid("30671840-84C7-4948-B258-C15FA2B45961")) }
                .AsEnumerable());
        }

        public async Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            // The license test short-circuits, so CanStartAsync runs only for licensed users, and
            // its answer decides the result.
            return licenseFacade.IsLicensed && await moveToResourcesController.CanStartAsync(suggestedActionContext.TextView);
        }
    }
}
