/*
 * Light-bulb action shown with the GenerateResource icon that, when invoked, starts the
 * move-to-resources controller on the action's text view. Its name and identifier are supplied by
 * the provider through the base class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.MoveToResources;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;

namespace DotVVM.Integration.VisualStudio.EditorSuggestedActions.MoveToResource
{
    public class MoveToResourceSuggestedAction : BaseHtmlSuggestedAction
    {
        /// <summary>
        /// The controller does the actual work; this class only forwards the text view to it.
        /// </summary>
        private readonly MoveToResourcesController moveToResourceController;

        /// <summary>
        /// Constructs a action object.
        /// </summary>
        public MoveToResourceSuggestedAction(SuggestedActionContext suggestedActionContext, MoveToResourcesController moveToResourceController, string displayName, Guid actionId) : base(suggestedActionContext, displayName, actionId)
        {
            this.moveToResourceController = moveToResourceController;
        }

        public override ImageMoniker IconMoniker => KnownMonikers.GenerateResource;

        /// <summary>
        /// Only the text view reaches the controller; the cancellation token is not passed on.
        /// </summary>
        public override async Task InvokeAsync(CancellationToken cancellationToken)
        {
            await moveToResourceController.StartAsync(SuggestedActionContext.TextView);
        }
    }
}
