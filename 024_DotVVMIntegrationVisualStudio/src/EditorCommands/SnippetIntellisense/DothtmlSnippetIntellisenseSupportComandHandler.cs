/*
 * Registers a dothtml snippet set through the ProvideLanguageCodeExpansion attribute and installs
 * a command filter in each editable dothtml view. The filter answers QueryStatus for VSStd2K
 * command 323 itself, marking it supported and enabled. Every other query and every execution goes
 * on to the next command target in the chain.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.LanguageServices;
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorCommands.SnippetIntellisense
{
    [ProvideLanguageCodeExpansion("86D487B0-7F1D-402B-919B-2C3B4794DEA2", "Dothtml", 106, "Dothtml", @"%InstallRoot%\Web\Snippets\Dothtml\1033\dothtml.xml", SearchPaths = @"%InstallRoot%\Web\Snippets\Dothtml\1033\", ForceCreateDirs = @"%InstallRoot%\Web\Snippets\Dothtml\1033\")]
    public class DothtmlSnippetIntellisenseSupportComandHandler : NextIOleCommandTarget
    {
        private readonly DothtmlSnippetIntellisenseSupportComandHandlerProvider provider;
        private ITextView textView;
        private IVsTextView textViewAdapter;

        public DothtmlSnippetIntellisenseSupportComandHandler(ITextView textView, IVsTextView textViewAdapter, DothtmlSnippetIntellisenseSupportComandHandlerProvider provider)
        {
            this.textView = textView;
            this.textViewAdapter = textViewAdapter;
            this.provider = provider;
        }

        public override int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            // Skipped while an automation function runs, so automated callers get the next
            // target's answer. Only the first entry of prgCmds is inspected; other entries in the
            // same query are left untouched.
            if (!VsShellUtilities.IsInAutomationFunction((IServiceProvider)provider.ServiceProvider)
                && pguidCmdGroup == VSConstants.VSStd2K
                && cCmds > 0
                && prgCmds[0].cmdID == 323)
            {
                // 3 combines OLECMDF_SUPPORTED and OLECMDF_ENABLED, and returning 0 reports S_OK.
                prgCmds[0].cmdf = 3;
                return 0;
            }
            return nextCommandTarget.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        public override int Execute(ref Guid pguidCmdGroup, uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            // Execution is left entirely to the base class.
            return base.Execute(ref pguidCmdGroup, nCmdId, nCmdexecopt, pvaIn, pvaOut);
        }
    }

    [Export(typeof(IVsTextViewCreationListener))]
    [Name("Dothtml Completion Handler")]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    public class DothtmlSnippetIntellisenseSupportComandHandlerProvider : Bases.BaseHandlerProvider, IVsTextViewCreationListener
    {
        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            // One handler per view, reused if the property already exists.
            textView.Properties.GetOrCreateSingletonProperty(() => new DothtmlSnippetIntellisenseSupportComandHandler(textView, textViewAdapter, this));
        }
    }
}
