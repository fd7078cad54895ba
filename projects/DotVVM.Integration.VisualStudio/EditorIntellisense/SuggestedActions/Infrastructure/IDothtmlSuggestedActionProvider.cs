/*
 * Declares an async check for whether suggested actions exist in a context, and an async fetch of
 * those actions for the same context.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure
{
    public interface IDothtmlSuggestedActionProvider
    {
        Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext);

        Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext);
    }
}
