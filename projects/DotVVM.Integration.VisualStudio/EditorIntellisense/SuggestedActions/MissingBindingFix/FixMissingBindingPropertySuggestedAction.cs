using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using System;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.VisualStudio.Imaging.Interop;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingBindingFix
{
    /// <summary>
    /// Light bulb entry that creates the missing property; all the logic lives in the shared
    /// service.
    /// </summary>
    public class FixMissingBindingPropertySuggestedAction : BaseHtmlSuggestedAction
    {
        public override string DisplayText { get; }

        public FixMissingBindingPropertyService FixMissingBindingService { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixMissingBindingPropertySuggestedAction"/> class.
        /// </summary>
        /// <param name="suggestedActionContext">The suggested action context.</param>
        /// <param name="displayName">Display name of the action in the context menu.</param>
        /// <param name="actionId">The ID of this action.</param>
        public FixMissingBindingPropertySuggestedAction(SuggestedActionContext suggestedActionContext, string displayName, string displayText, Guid actionId, FixMissingBindingPropertyService fixMissingBindingService)
            : base(suggestedActionContext, displayName, actionId)
        {
            // This is the longer text shown in the menu, such as "Create property int Count in
            // class MyViewModel", separate from the short display name passed to the base class.
            DisplayText = displayText;
            FixMissingBindingService = fixMissingBindingService;
        }

        public override ImageMoniker IconMoniker => Microsoft.VisualStudio.Imaging.KnownMonikers.Repair;

        /// <summary>
        /// Applies the suggested action.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        public override async Task InvokeAsync(CancellationToken cancellationToken)
        {
            // Runs against the caret position captured when the action was offered, and not
            // against where the caret is now.
            await FixMissingBindingService.PerformFixAsync(SuggestedActionContext.TextBuffer, SuggestedActionContext.Attribute, SuggestedActionContext.CaretPosition);
        }

    }
}
