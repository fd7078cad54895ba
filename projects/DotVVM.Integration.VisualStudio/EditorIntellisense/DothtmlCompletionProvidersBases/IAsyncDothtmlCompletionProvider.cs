/*
 * Declares a completion provider contract: an async entry list for a dothtml completion context
 * and source, the completion kind it serves, and a workspace-change notification.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    /// <summary>
    /// Implementation of completion provider
    /// </summary>
    public interface IAsyncDothtmlCompletionProvider
    {
        /// <summary>
        /// Asynchronously gets a list of completion entries
        /// </summary>
        Task<IEnumerable<CompletionItem>> GetEntriesAsync(
            DothtmlCompletionContext context,
            IAsyncCompletionSource completionSource);

        /// <summary>
        /// Lets callers pick providers by the kind of position being completed.
        /// </summary>
        DothtmlCompletionType CompletionType { get; }
        void OnWorkspaceChanged();
    }
}
