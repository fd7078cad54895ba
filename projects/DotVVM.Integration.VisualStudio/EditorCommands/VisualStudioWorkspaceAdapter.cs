/*
 * Exposes the Visual Studio Roslyn workspace through IWorkspaceAdapter. It forwards
 * go-to-definition calls and the current solution to the VisualStudioWorkspace that MEF imports.
 */
using System.ComponentModel.Composition;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.LanguageServices;

namespace DotVVM.Integration.VisualStudio.EditorCommands
{
    [Export(typeof(IWorkspaceAdapter))]
    public class VisualStudioWorkspaceAdapter : IWorkspaceAdapter
    {
        [Import]
        private VisualStudioWorkspace Workspace { get; set; }

        public bool TryGoToDefinition(ISymbol symbol, Project project, CancellationToken token)
        {
            return Workspace.TryGoToDefinition(symbol, project, token);
        }

        public Solution CurrentSolution => Workspace.CurrentSolution;
    }
}
