/*
 * MEF-exported factory that returns a new DteUndoContextWrap built with the requested name on each
 * call.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Logging.Services;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Shell.Interop;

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
