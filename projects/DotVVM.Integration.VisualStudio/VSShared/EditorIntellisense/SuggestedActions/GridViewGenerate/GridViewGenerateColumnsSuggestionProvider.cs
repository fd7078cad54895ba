/*
 * Exported through MEF as a dothtml suggested action provider. It reports availability through the
 * service's CanApplyAsync and then offers a single "Generate columns" action built on the same
 * service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.GridViewGenerate
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    internal class GridViewGenerateColumnsSuggestionProvider : IDothtmlSuggestedActionProvider
    {
        private readonly GridViewGenerateColumnsService service;

        /// <summary>
        /// The GUID is fixed, so every instance and every action created here shares the same
        /// identifier.
        /// </summary>
        public Guid ActionId { get; } = new Guid("890F6BCB-3137-4B90-A42C-99E73FA0831A");

        [ImportingConstructor]
        public GridViewGenerateColumnsSuggestionProvider(GridViewGenerateColumnsService service)
        {
            this.service = service;
        }


        public Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            return service.CanApplyAsync(suggestedActionContext.TextBuffer, suggestedActionContext.CaretPosition, suggestedActionContext.Element);
        }


        /// <summary>
        /// The action is built without repeating the availability check, and its work happens only
        /// when it is invoked.
        /// </summary>
        public Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            return Task.FromResult((IEnumerable<ISuggestedAction>)new ISuggestedAction[]
            {
                new GridViewGenerateColumnsSuggestedAction(suggestedActionContext, "Generate columns", this.ActionId, service)
            });
        }
    }
}
