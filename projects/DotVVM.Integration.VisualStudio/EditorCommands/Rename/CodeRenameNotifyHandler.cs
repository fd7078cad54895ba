/*
 * Renames dothtml references along with a C# symbol. Before a global rename, the handler hands the
 * workspace, symbol and new name to the imported CodeRenameService. It also supplies a factory
 * that opens each affected file in an InvisibleEditorHandler.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Utilities;
using Workspace = Microsoft.CodeAnalysis.Workspace;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Rename
{
    [Export(typeof(IRefactorNotifyServiceProxy))]
    [ContentType("CSharp")]
    public class CodeRenameNotifyHandler : IRefactorNotifyServiceProxy
    {
        [Import]
        public CodeRenameService RenameService { get; set; }

        /// <inheritdoc />
        public async Task BeforeGlobalSymbolRenamedAsync(Workspace workspace, ISymbol symbol, string newName)
        {
            try
            {
                await RenameService.RenameAllReferencesAsync(workspace, symbol, newName, (sp, fileName, needsSave, needsUndoDisabled)
                    => new InvisibleEditorHandler(sp, fileName, needsSave, needsUndoDisabled));
            }
            catch (System.Exception e)
            {
                // Any exception is logged and not rethrown, so a failure here never reaches the
                // code that called the notification.
                e.Log();
            }

        }
    }
}
