// Stand-ins for the parts of Visual Studio's editor that sit between the shell and a view, as the package's UI-testing
// handlers reach them: the text manager's active view (SVsTextManager), and the key processor through which a command
// is sent to the view's command chain (the view adapters and the chain are in EditorAdapters.cs, the completion brokers
// in CompletionBrokers.cs). Members the package does not call answer E_NOTIMPL.
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>The text manager (SVsTextManager): the active view is the view of the file whose window was activated.</summary>
    public sealed class HostTextManager : IVsTextManager
    {
        private readonly HostDte dte;

        /// <summary>
        /// The manager keeps the DTE rather than a view, so the active view is looked up on each
        /// call and follows whichever window was activated last.
        /// </summary>
        public HostTextManager(HostDte dte) { this.dte = dte; }

        /// <summary>
        /// fMustHaveFocus and pBuffer are ignored. The answer is the active window's view, whatever
        /// buffer is asked for and whether or not that view has focus.
        /// </summary>
        public int GetActiveView(int fMustHaveFocus, IVsTextBuffer pBuffer, out IVsTextView ppView)
        {
            // With no active view the answer is null. Otherwise the editor's text view is mapped
            // through the host's EditorAdapters part to the IVsTextView the package's interop code
            // expects.
            ppView = dte.ActiveView == null ? null : dte.Host.Get<EditorAdapters>().GetViewAdapter(dte.ActiveView.TextView);
            // Both ways of having no view, no active window or no adapter for its view, answer
            // E_FAIL. Callers must check the result before they use ppView.
            return ppView == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        /// <summary>
        /// The rest of IVsTextManager answers E_NOTIMPL. Out parameters are set to their defaults,
        /// and array arguments are left untouched.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.RegisterView(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView @pView, global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.UnregisterView(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView @pView) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.EnumViews(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer, out global::Microsoft.VisualStudio.TextManager.Interop.IVsEnumTextViews @ppEnum) { @ppEnum = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.CreateSelectionAction(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer, out global::Microsoft.VisualStudio.TextManager.Interop.IVsTextSelectionAction @ppAction) { @ppAction = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.MapFilenameToLanguageSID(global::System.String @pszFileName, out global::System.Guid @pguidLangSID) { @pguidLangSID = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.GetRegisteredMarkerTypeID(ref global::System.Guid @pguidMarker, out global::System.Int32 @piMarkerTypeID) { @piMarkerTypeID = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.GetMarkerTypeInterface(global::System.Int32 @iMarkerTypeID, out global::Microsoft.VisualStudio.TextManager.Interop.IVsTextMarkerType @ppMarkerType) { @ppMarkerType = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.GetMarkerTypeCount(out global::System.Int32 @piMarkerTypeCount) { @piMarkerTypeCount = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.GetUserPreferences(global::Microsoft.VisualStudio.TextManager.Interop.VIEWPREFERENCES[] @pViewPrefs, global::Microsoft.VisualStudio.TextManager.Interop.FRAMEPREFERENCES[] @pFramePrefs, global::Microsoft.VisualStudio.TextManager.Interop.LANGPREFERENCES[] @pLangPrefs, global::Microsoft.VisualStudio.TextManager.Interop.FONTCOLORPREFERENCES[] @pColorPrefs) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.SetUserPreferences(global::Microsoft.VisualStudio.TextManager.Interop.VIEWPREFERENCES[] @pViewPrefs, global::Microsoft.VisualStudio.TextManager.Interop.FRAMEPREFERENCES[] @pFramePrefs, global::Microsoft.VisualStudio.TextManager.Interop.LANGPREFERENCES[] @pLangPrefs, global::Microsoft.VisualStudio.TextManager.Interop.FONTCOLORPREFERENCES[] @pColorPrefs) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.SetFileChangeAdvise(global::System.String @pszFileName, global::System.Int32 @fStart) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.SuspendFileChangeAdvise(global::System.String @pszFileName, global::System.Int32 @fSuspend) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.NavigateToPosition(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer, ref global::System.Guid @guidDocViewType, global::System.Int32 @iPos, global::System.Int32 @iLen) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.NavigateToLineAndColumn(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer, ref global::System.Guid @guidDocViewType, global::System.Int32 @iStartRow, global::System.Int32 @iStartIndex, global::System.Int32 @iEndRow, global::System.Int32 @iEndIndex) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.GetBufferSccStatus(global::Microsoft.VisualStudio.TextManager.Interop.IVsUserData @pBufData, out global::System.Int32 @pbNonEditable) { @pbNonEditable = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.RegisterBuffer(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.UnregisterBuffer(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.EnumBuffers(out global::Microsoft.VisualStudio.TextManager.Interop.IVsEnumTextBuffers @ppEnum) { @ppEnum = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.GetPerLanguagePreferences(global::Microsoft.VisualStudio.TextManager.Interop.LANGPREFERENCES[] @pLangPrefs) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.SetPerLanguagePreferences(global::Microsoft.VisualStudio.TextManager.Interop.LANGPREFERENCES[] @pLangPrefs) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.AttemptToCheckOutBufferFromScc(global::Microsoft.VisualStudio.TextManager.Interop.IVsUserData @pBufData, out global::System.Int32 @pfCheckoutSucceeded) { @pfCheckoutSucceeded = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.GetShortcutManager(out global::Microsoft.VisualStudio.TextManager.Interop.IVsShortcutManager @ppShortcutMgr) { @ppShortcutMgr = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.RegisterIndependentView(global::System.Object @pUnk, global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.UnregisterIndependentView(global::System.Object @pUnk, global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.IgnoreNextFileChange(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.AdjustFileChangeIgnoreCount(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer, global::System.Int32 @fIgnore) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.GetBufferSccStatus2(global::System.String @pszFileName, out global::System.Int32 @pbNonEditable, out global::System.Int32 @piStatusFlags) { @pbNonEditable = default; @piStatusFlags = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.AttemptToCheckOutBufferFromScc2(global::System.String @pszFileName, out global::System.Int32 @pfCheckoutSucceeded, out global::System.Int32 @piStatusFlags) { @pfCheckoutSucceeded = default; @piStatusFlags = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.EnumLanguageServices(out global::Microsoft.VisualStudio.TextManager.Interop.IVsEnumGUID @ppEnum) { @ppEnum = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextManager.EnumIndependentViews(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @pBuffer, out global::Microsoft.VisualStudio.TextManager.Interop.IVsEnumIndependentViews @ppEnum) { @ppEnum = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }

    /// <summary>
    /// The editor's key processor provider (Visual Studio's is named DefaultKeyProcessorFactory): its processor sends a
    /// command, or the typed text, to the view's command chain, as a key bound to the command does.
    /// </summary>
    [Export(typeof(IKeyProcessorProvider))]
    [Name("DefaultKeyProcessor")]
    [ContentType("any")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    public sealed class DefaultKeyProcessorFactory : IKeyProcessorProvider
    {
        /// <summary>
        /// Composition sets this when it creates the factory. GetAssociatedProcessor needs it to
        /// find the view's adapter.
        /// </summary>
        [Import]
        internal EditorAdapters Adapters { get; set; }

        /// <summary>
        /// A new processor is made on each call. The adapter must be a HostVsTextView, because the
        /// cast throws InvalidCastException for any other IVsTextView.
        /// </summary>
        public KeyProcessor GetAssociatedProcessor(IWpfTextView wpfTextView) => new CommandKeyProcessor((HostVsTextView)Adapters.GetViewAdapter(wpfTextView));

        /// <summary>
        /// Only text input is overridden. SendCommand is public, so any command group and id, not
        /// only TYPECHAR, can be sent through the same chain.
        /// </summary>
        private sealed class CommandKeyProcessor : KeyProcessor
        {
            /// <summary>
            /// The view's interop adapter. Its Exec passes a command into the view's command chain.
            /// </summary>
            private readonly HostVsTextView adapter;

            /// <summary>
            /// The adapter is fixed for the processor's lifetime, so commands go to the view the
            /// processor was made for, not to the view that is active later.
            /// </summary>
            public CommandKeyProcessor(HostVsTextView adapter) { this.adapter = adapter; }

            /// <summary>Typed text goes to the command chain as one TYPECHAR command a character, as the editor sends it.</summary>
            public override void TextInput(System.Windows.Input.TextCompositionEventArgs args)
            {
                // One command is sent for each UTF-16 char, in order: typing "ab" sends TYPECHAR
                // with 97 and then with 98. A character outside the Basic Multilingual Plane
                // arrives as two surrogate chars and is sent as two commands. The cast to ushort
                // makes each VARIANT a VT_UI2.
                foreach (var typed in args.Text)
                    SendCommand(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.TYPECHAR, (ushort)typed);
                // The input is marked handled only after every character has been sent, so the
                // same input is not processed again further along.
                args.Handled = true;
            }

            /// <summary>The command goes first to the first target of the chain; its argument is passed as a VARIANT.</summary>
            public void SendCommand(Guid group, uint id, object argument)
            {
                // Stays zero when there is no argument, so Exec then receives a null input
                // pointer.
                var variant = IntPtr.Zero;
                // The finally block releases the VARIANT memory even if Exec throws.
                try
                {
                    // A null argument sends the command with no input at all, for commands that
                    // take none.
                    if (argument != null)
                    {
                        // The VARIANT is written into COM task memory, which the finally block
                        // returns with FreeCoTaskMem.
                        variant = Marshal.AllocCoTaskMem(16);
                        // Marshals the managed value into that memory by the usual interop rules;
                        // for the ushort that TextInput passes, this gives a VT_UI2 VARIANT.
                        Marshal.GetNativeVariantForObject(argument, variant);
                    }
                    // A command no target supports does nothing, as a key bound to it does.
                    adapter.Exec(group, id, variant);
                }
                finally
                {
                    // Frees memory only if some was allocated; a command sent without an argument
                    // leaves the pointer at zero.
                    if (variant != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(variant);
                }
            }
        }
    }
}
