/*
 * Wraps the column generation in an editor suggested action with a results-to-grid icon.
 * Invocation hands the text view, buffer and element from the context captured at construction to
 * the shared service, which does all the work.
 */
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions;
using System;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.GridViewGenerate
{
    /// <summary>
    /// A suggested action that generates the columns of a GridView from its data source.
    /// </summary>
    internal class GridViewGenerateColumnsSuggestedAction : BaseHtmlSuggestedAction
    {
        private readonly GridViewGenerateColumnsService service;

        public GridViewGenerateColumnsSuggestedAction(SuggestedActionContext suggestedActionContext,
                                                                   string displayName,
                                                                   Guid actionId, GridViewGenerateColumnsService service)
            : base(suggestedActionContext, displayName, actionId)
        {
            this.service = service;
        }


        public override Task InvokeAsync(CancellationToken cancellationToken)
        {
            // The view, buffer and element come from the context captured when the action was
            // created, not from the current caret.
            return service.InvokeAsync(SuggestedActionContext.TextView, SuggestedActionContext.TextBuffer, SuggestedActionContext.Element, cancellationToken);
        }

        public override ImageMoniker IconMoniker => KnownMonikers.ResultsToGrid;
    }
}
