using System;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands
{
    /// <summary>
    /// A command filter put first in a view's command chain. Commands of CommandGroupId whose id is
    /// in CommandIds go to ExecuteAsync; the rest, and the ones ExecuteAsync does not take (false),
    /// go on to the next target.
    /// </summary>
    public abstract class BaseCommandTarget : IOleCommandTarget
    {
        public ITextView TextView { get; }

        protected BaseHandlerProvider HandlerProvider { get; }

        protected NextIOleCommandTarget NextCommandTarget { get; }

        public abstract Guid CommandGroupId { get; }

        public abstract uint[] CommandIds { get; }

        protected BaseCommandTarget(IVsTextView textViewAdapter, ITextView textView, BaseHandlerProvider provider)
        {
            TextView = textView;
            HandlerProvider = provider;
            // Without an adapter there is no command chain to join; the target can still be
            // called directly.
            if (textViewAdapter != null)
            {
                NextCommandTarget = new NextIOleCommandTarget<BaseCommandTarget>(textViewAdapter, this);
            }
        }

        protected abstract Task<bool> ExecuteAsync(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget);

        private bool IsHandled(Guid commandGroup, uint commandId) => commandGroup == CommandGroupId && CommandIds.Contains(commandId);

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (IsHandled(pguidCmdGroup, nCmdID))
            {
                try
                {
                    var handled = ThreadHelper.JoinableTaskFactory.Run(() => ExecuteAsync(nCmdID, nCmdexecopt, pvaIn, pvaOut, NextCommandTarget));
                    if (handled)
                    {
                        return VSConstants.S_OK;
                    }
                }
                catch (Exception e)
                {
                    e.Log();
                    return VSConstants.S_OK;
                }
            }
            return NextCommandTarget?.Execute(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut) ?? (int)Constants.OLECMDERR_E_NOTSUPPORTED;
        }

        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (pguidCmdGroup == CommandGroupId)
            {
                for (var i = 0; i < cCmds; i++)
                {
                    if (CommandIds.Contains(prgCmds[i].cmdID))
                    {
                        prgCmds[i].cmdf = (uint)(OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED);
                        return VSConstants.S_OK;
                    }
                }
            }
            return NextCommandTarget?.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText) ?? (int)Constants.OLECMDERR_E_NOTSUPPORTED;
        }
    }
}
