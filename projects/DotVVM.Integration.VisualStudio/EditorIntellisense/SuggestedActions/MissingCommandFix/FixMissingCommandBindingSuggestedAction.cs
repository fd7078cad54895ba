/*
 * Represents one entry in the editor's suggested-actions menu. When chosen, it asks the fix
 * service to generate the missing command method for the caret position. The command type fixed at
 * construction decides whether the generated method returns Task or void, and the display text is
 * the description the provider computed beforehand.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Framework.Binding;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingCommandFix
{
    public class FixMissingCommandBindingSuggestedAction : BaseHtmlSuggestedAction
    {
        private readonly FixMissingCommandBindingService fixMissingCommandBindingService;

        public override ImageMoniker IconMoniker => KnownMonikers.Repair;
        public override string DisplayText { get; }
        public CommandType CommandType { get; }

        public FixMissingCommandBindingSuggestedAction(Infrastructure.SuggestedActionContext suggestedActionContext, string displayName, string displayText, Guid actionId, FixMissingCommandBindingService fixMissingCommandBindingService, CommandType commandType) : base(suggestedActionContext, displayName, actionId)
        {
            DisplayText = displayText;
            this.fixMissingCommandBindingService = fixMissingCommandBindingService;
            CommandType = commandType;
        }

        public override async Task InvokeAsync(CancellationToken cancellationToken)
        {
            // Buffer and caret come from the suggestion context given at construction.
            // PerformFixAsync repeats every lookup instead of reusing the provider's earlier
            // results.
            await fixMissingCommandBindingService.PerformFixAsync(SuggestedActionContext.TextBuffer, SuggestedActionContext.CaretPosition, CommandType);
        }
    }
}
