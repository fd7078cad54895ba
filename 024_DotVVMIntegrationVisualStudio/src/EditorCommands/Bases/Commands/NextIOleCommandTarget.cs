/*
 * Forwards OLE command execution and status queries to the next command target in a text view's
 * filter chain, as a base for command handlers.
 */
using System;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands
{
    public class NextIOleCommandTarget
    {
        protected IOleCommandTarget nextCommandTarget;

        /// <summary>
        /// Leaves nextCommandTarget unset for subclasses that fill it themselves, as the generic
        /// variant does through AddCommandFilter.
        /// </summary>
        protected NextIOleCommandTarget()
        {
        }

        public NextIOleCommandTarget(IOleCommandTarget nextCommandTarget)
        {
            this.nextCommandTarget = nextCommandTarget;
        }

        public virtual int Execute(ref Guid pguidCmdGroup, uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            try
            {
                // The command group is copied to a local before being passed by ref, so the next
                // target cannot change the caller's Guid.
                var cmdGroup = pguidCmdGroup;
                return nextCommandTarget.Exec(ref cmdGroup, nCmdId, nCmdexecopt, pvaIn, pvaOut);
            }
            catch (Exception e)
            {
                // Any exception from the next target is logged and reported as S_OK, so the
                // failure is not returned to the caller as an HRESULT.
                e.Log();
                return VSConstants.S_OK;
            }
        }

        public virtual int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            // Unlike Execute, this passes the caller's Guid by ref directly and lets exceptions
            // propagate.
            return nextCommandTarget.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }
    }
}
