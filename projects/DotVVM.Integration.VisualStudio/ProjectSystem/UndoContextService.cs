/*
 * Exported factory that returns a new DTE undo-context wrapper, carrying the given name, on each
 * Create call.
 */
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IUndoContextService))]
    class UndoContextService : IUndoContextService
    {
        public IUndoContext Create(string name)
        {
            return new DteUndoContextWrap(name);
        }
    }
}
