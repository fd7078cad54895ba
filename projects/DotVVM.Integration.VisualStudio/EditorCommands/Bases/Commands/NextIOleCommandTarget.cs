/*
 * Wraps the next command target in a text view's command-filter chain so commands can be passed on
 * to it. The generic subclass registers a filter on the view with AddCommandFilter, which returns
 * the target that was previously next in the chain. The base class then forwards Exec and
 * QueryStatus calls to that target.
 */
using System;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands
{
    public class NextIOleCommandTarget
    {
        protected Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget nextCommandTarget;

        /// <summary>
        /// Leaves nextCommandTarget null; a subclass must assign it before Execute or QueryStatus
        /// is called.
        /// </summary>
        protected NextIOleCommandTarget()
        {
        }

        public NextIOleCommandTarget(Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget nextCommandTarget)
        {
            this.nextCommandTarget = nextCommandTarget;
        }

        public virtual int Execute(ref Guid pguidCmdGroup, uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            try
            {
                // The ref argument is copied so the downstream Exec cannot change the caller's
                // group GUID.
                var commandGroup = pguidCmdGroup;
                return nextCommandTarget.Exec(ref commandGroup, nCmdId, nCmdexecopt, pvaIn, pvaOut);
            }
            catch (Exception e)
            {
                // Exceptions thrown downstream are logged and reported as S_OK, so they are not
                // propagated back to the caller of Execute.
                e.Log();
                return VSConstants.S_OK;
            }
        }

        public virtual int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, Microsoft.VisualStudio.OLE.Interop.OLECMD[] prgCmds, IntPtr pCmdText)
        {
            return nextCommandTarget.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }
    }

    public class NextIOleCommandTarget<T> : NextIOleCommandTarget
        where T : Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget
    {
        public NextIOleCommandTarget(IVsTextView textViewAdapter, T myCommand)
        {
            // AddCommandFilter puts myCommand at the front of the view's chain and writes the
            // displaced next target into nextCommandTarget.
            textViewAdapter.AddCommandFilter(myCommand, out nextCommandTarget);
        }
    }
}
