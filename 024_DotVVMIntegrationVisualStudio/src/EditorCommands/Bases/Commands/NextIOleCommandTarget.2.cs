/*
 * Registers the given command as a filter on a text view, and keeps the next target in the chain
 * that AddCommandFilter hands back.
 */
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands
{
    public class NextIOleCommandTarget<T> : NextIOleCommandTarget where T : IOleCommandTarget
    {
        public NextIOleCommandTarget(IVsTextView textViewAdapter, T myCommand)
        {
            textViewAdapter.AddCommandFilter(myCommand, out nextCommandTarget);
        }
    }
}
