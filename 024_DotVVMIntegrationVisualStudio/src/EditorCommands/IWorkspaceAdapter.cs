/*
 * Offers Roslyn symbol navigation within a project, cancellable by token, plus access to the
 * current solution.
 */
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.EditorCommands
{
    public interface IWorkspaceAdapter
    {
        bool TryGoToDefinition(
            ISymbol symbol,
            Project project,
            System.Threading.CancellationToken token
        );

        Solution CurrentSolution { get; }
    }
}
