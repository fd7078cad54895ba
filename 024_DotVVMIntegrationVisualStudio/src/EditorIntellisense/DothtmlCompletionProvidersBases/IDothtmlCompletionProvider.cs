/*
 * A completion source for one completion kind: it yields entries for a context and is told when
 * the workspace changes.
 */
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    public interface IDothtmlCompletionProvider
    {
        DothtmlCompletionType CompletionType { get; }

        IEnumerable<SimpleDothtmlCompletion> GetEntries(DothtmlCompletionContext context);

        void OnWorkspaceChanged();
    }
}
