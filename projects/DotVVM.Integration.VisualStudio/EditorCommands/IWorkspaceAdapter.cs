/*
 * Exposes the current Roslyn solution and a cancellable go-to-definition attempt for a symbol,
 * reporting success as a bool.
 */
using System.Threading;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.EditorCommands
{
    public interface IWorkspaceAdapter
    {
        bool TryGoToDefinition(ISymbol symbol, Project project, CancellationToken token);

        Solution CurrentSolution { get; }
    }
}
