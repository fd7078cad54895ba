/*
 * Makes the Insert Snippet command available in editable dothtml views. When such a view is
 * created, the exported provider attaches one command filter to it and stores that filter as a
 * singleton view property. The filter adds itself to the view adapter's command chain and keeps
 * the next target it is given. QueryStatus reports Insert Snippet as enabled and supported unless
 * an automation function is running; every other status query goes on to the next target. Exec
 * defers to the base Execute.
 */
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;

namespace DotVVM.Integration.VisualStudio.EditorCommands.SnippetIntellisense
{
    /// <summary>
    /// Joins the view's command chain (first), so it answers Insert Snippet's status in dothtml views.
    /// </summary>
    public class DothtmlSnippetIntellisenseSupportComandHandler : NextIOleCommandTarget, IOleCommandTarget
    {
        /// <summary>
        /// Command id in the VSStd2K group that QueryStatus answers for; only the first entry of
        /// prgCmds is compared with it.
        /// </summary>
        private const uint InsertSnippetCommandId = 323;

        DothtmlSnippetIntellisenseSupportComandHandlerProvider provider;
        ITextView textView;
        IVsTextView textViewAdapter;

        public DothtmlSnippetIntellisenseSupportComandHandler(ITextView textView, IVsTextView textViewAdapter, DothtmlSnippetIntellisenseSupportComandHandlerProvider provider)
        {
            this.textView = textView;
            this.textViewAdapter = textViewAdapter;
            this.provider = provider;
            textViewAdapter.AddCommandFilter(this, out nextCommandTarget);
        }

        public override int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (!VsShellUtilities.IsInAutomationFunction(provider.ServiceProvider))
            {
                // The cCmds > 0 check guards the prgCmds[0] access. A query whose first command is
                // any other id is forwarded unchanged, even if a later entry is Insert Snippet.
                if (pguidCmdGroup == VSConstants.VSStd2K && cCmds > 0 && prgCmds[0].cmdID == InsertSnippetCommandId)
                {
                    prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED);
                    // Returning 0 (S_OK) without calling the next target means later filters in
                    // the chain never see this query.
                    return 0;
                }
            }

            return nextCommandTarget.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        public int Exec(ref Guid pguidCmdGroup, uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            return Execute(ref pguidCmdGroup, nCmdId, nCmdexecopt, pvaIn, pvaOut);
        }
    }

    [Export(typeof(IVsTextViewCreationListener))]
    [Name("Dothtml Completion Handler")]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    public class DothtmlSnippetIntellisenseSupportComandHandlerProvider : BaseHandlerProvider
    {
        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            // The singleton property guarantees one filter per view, so a repeated creation
            // callback cannot add the filter to the command chain twice.
            textView.Properties.GetOrCreateSingletonProperty(() => new DothtmlSnippetIntellisenseSupportComandHandler(textView, textViewAdapter, this));
        }
    }
}
