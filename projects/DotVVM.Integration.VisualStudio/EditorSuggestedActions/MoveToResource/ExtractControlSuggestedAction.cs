/*
 * Light-bulb action shown with the UserControl icon that, when invoked, starts the extract-control
 * controller on the action's text view. Its display name and identifier come from the creating
 * provider through the base class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;

namespace DotVVM.Integration.VisualStudio.EditorSuggestedActions.MoveToResource
{
    public class ExtractControlSuggestedAction : BaseHtmlSuggestedAction
    {
        private readonly ExtractControlController extractControlController;

        public ExtractControlSuggestedAction(SuggestedActionContext suggestedActionContext, ExtractControlController extractControlController, string displayName, Guid actionId) : base(suggestedActionContext, displayName, actionId)
        {
            this.extractControlController = extractControlController;
        }

        public override ImageMoniker IconMoniker => KnownMonikers.UserControl;

        /// <summary>
        /// Only the text view is handed to the controller; the cancellation token is not passed on.
        /// </summary>
        public override async Task InvokeAsync(CancellationToken cancellationToken)
        {
            await extractControlController.StartAsync(SuggestedActionContext.TextView);
        }
    }
}
