// Stand-ins for the parts of Visual Studio's editor that sit between the shell and a view, as the package's UI-testing
// handlers reach them: the text manager's active view (SVsTextManager), the view adapter (IVsTextView) that the
// editor's command chain hangs on, the adapter service that maps it to the view, the WPF view's own members (no WPF
// here: no visual element, no layout), the key processor through which a command is sent to the view, and the completion
// broker with its sessions. Members the package does not call answer E_NOTIMPL or throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>The text manager (SVsTextManager): the active view is the view of the file whose window was activated.</summary>
    public sealed class HostTextManager : IVsTextManager
    {
        private readonly HostDte dte;

        public HostTextManager(HostDte dte) { this.dte = dte; }

        public int GetActiveView(int fMustHaveFocus, IVsTextBuffer pBuffer, out IVsTextView ppView)
        {
            ppView = dte.ActiveView == null ? null : HostTextViewAdapter.Of(dte.ActiveView.TextView);
            return ppView == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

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
    /// The adapter of a view (what the editor hands IVsTextViewCreationListener parts): its command chain, where each
    /// added filter goes first and gets the former first target as its next; the last target is the editor's own, which
    /// types a character and starts completion (Ctrl+Space, Ctrl+J), and supports nothing else here.
    /// </summary>
    public sealed class HostTextViewAdapter : IVsTextView
    {
        public HostTextViewAdapter(ITextView view)
        {
            View = view;
            FirstCommandTarget = new EditorCommandTarget(view);
        }

        public ITextView View { get; }
        public IOleCommandTarget FirstCommandTarget { get; private set; }

        public static HostTextViewAdapter Of(ITextView view) => view.Properties.GetOrCreateSingletonProperty(() => new HostTextViewAdapter(view));

        /// <summary>What the editor does when it creates a view: the view creation listeners of its content type join it.</summary>
        public static void Created(VisualStudioHost host, OpenDocument document)
        {
            var adapter = Of(document.TextView);
            foreach (var listener in host.GetForContentType<IVsTextViewCreationListener>(document.TextBuffer.ContentType))
                listener.VsTextViewCreated(adapter);
        }

        public int AddCommandFilter(IOleCommandTarget pNewCmdTarg, out IOleCommandTarget ppNextCmdTarg)
        {
            ppNextCmdTarg = FirstCommandTarget;
            FirstCommandTarget = pNewCmdTarg;
            return VSConstants.S_OK;
        }

        public int RemoveCommandFilter(IOleCommandTarget pCmdTarg) => VSConstants.E_NOTIMPL;

        private sealed class EditorCommandTarget : IOleCommandTarget
        {
            private readonly ITextView view;

            public EditorCommandTarget(ITextView view) { this.view = view; }

            private static bool IsCompletion(Guid group, uint id)
                => group == VSConstants.VSStd2K && (id == (uint)VSConstants.VSStd2KCmdID.COMPLETEWORD || id == (uint)VSConstants.VSStd2KCmdID.SHOWMEMBERLIST);

            private static bool IsTyping(Guid group, uint id) => group == VSConstants.VSStd2K && id == (uint)VSConstants.VSStd2KCmdID.TYPECHAR;

            public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
            {
                if (IsCompletion(pguidCmdGroup, nCmdID))
                {
                    HostCompletionBroker.Instance.TriggerCompletion(view);
                    return VSConstants.S_OK;
                }
                if (IsTyping(pguidCmdGroup, nCmdID))
                {
                    // The typed character goes in at the caret, which moves past it.
                    var typed = Convert.ToChar(Marshal.GetObjectForNativeVariant(pvaIn));
                    var position = view.Caret.Position.BufferPosition.Position;
                    view.TextBuffer.Insert(position, typed.ToString());
                    view.Caret.MoveTo(new SnapshotPoint(view.TextSnapshot, position + 1));
                    return VSConstants.S_OK;
                }
                return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
            }

            public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
            {
                for (var i = 0; i < cCmds; i++)
                    prgCmds[i].cmdf = IsCompletion(pguidCmdGroup, prgCmds[i].cmdID) || IsTyping(pguidCmdGroup, prgCmds[i].cmdID) ? (uint)(OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED) : 0;
                return VSConstants.S_OK;
            }
        }

        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.Initialize(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextLines @pBuffer, global::System.IntPtr @hwndParent, global::System.UInt32 @InitFlags, global::Microsoft.VisualStudio.TextManager.Interop.INITVIEW[] @pInitView) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.CloseView() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetCaretPos(out global::System.Int32 @piLine, out global::System.Int32 @piColumn) { @piLine = default; @piColumn = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.SetCaretPos(global::System.Int32 @iLine, global::System.Int32 @iColumn) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetSelectionSpan(global::Microsoft.VisualStudio.TextManager.Interop.TextSpan[] @pSpan) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetSelection(out global::System.Int32 @piAnchorLine, out global::System.Int32 @piAnchorCol, out global::System.Int32 @piEndLine, out global::System.Int32 @piEndCol) { @piAnchorLine = default; @piAnchorCol = default; @piEndLine = default; @piEndCol = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.SetSelection(global::System.Int32 @iAnchorLine, global::System.Int32 @iAnchorCol, global::System.Int32 @iEndLine, global::System.Int32 @iEndCol) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::Microsoft.VisualStudio.TextManager.Interop.TextSelMode global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetSelectionMode() { throw new global::System.NotSupportedException(); }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.SetSelectionMode(global::Microsoft.VisualStudio.TextManager.Interop.TextSelMode @iSelMode) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.ClearSelection(global::System.Int32 @fMoveToAnchor) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.CenterLines(global::System.Int32 @iTopLine, global::System.Int32 @iCount) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetSelectedText(out global::System.String @pbstrText) { @pbstrText = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetSelectionDataObject(out global::Microsoft.VisualStudio.OLE.Interop.IDataObject @ppIDataObject) { @ppIDataObject = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetTextStream(global::System.Int32 @iTopLine, global::System.Int32 @iTopCol, global::System.Int32 @iBottomLine, global::System.Int32 @iBottomCol, out global::System.String @pbstrText) { @pbstrText = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetBuffer(out global::Microsoft.VisualStudio.TextManager.Interop.IVsTextLines @ppBuffer) { @ppBuffer = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.SetBuffer(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextLines @pBuffer) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.IntPtr global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetWindowHandle() { throw new global::System.NotSupportedException(); }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetScrollInfo(global::System.Int32 @iBar, out global::System.Int32 @piMinUnit, out global::System.Int32 @piMaxUnit, out global::System.Int32 @piVisibleUnits, out global::System.Int32 @piFirstVisibleUnit) { @piMinUnit = default; @piMaxUnit = default; @piVisibleUnits = default; @piFirstVisibleUnit = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.SetScrollPosition(global::System.Int32 @iBar, global::System.Int32 @iFirstVisibleUnit) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.UpdateCompletionStatus(global::Microsoft.VisualStudio.TextManager.Interop.IVsCompletionSet @pCompSet, global::System.UInt32 @dwFlags) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.UpdateTipWindow(global::Microsoft.VisualStudio.TextManager.Interop.IVsTipWindow @pTipWindow, global::System.UInt32 @dwFlags) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetWordExtent(global::System.Int32 @iLine, global::System.Int32 @iCol, global::System.UInt32 @dwFlags, global::Microsoft.VisualStudio.TextManager.Interop.TextSpan[] @pSpan) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.RestrictViewRange(global::System.Int32 @iMinLine, global::System.Int32 @iMaxLine, global::Microsoft.VisualStudio.TextManager.Interop.IVsViewRangeClient @pClient) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.ReplaceTextOnLine(global::System.Int32 @iLine, global::System.Int32 @iStartCol, global::System.Int32 @iCharsToReplace, global::System.String @pszNewText, global::System.Int32 @iNewLen) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetLineAndColumn(global::System.Int32 @iPos, out global::System.Int32 @piLine, out global::System.Int32 @piIndex) { @piLine = default; @piIndex = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetNearestPosition(global::System.Int32 @iLine, global::System.Int32 @iCol, out global::System.Int32 @piPos, out global::System.Int32 @piVirtualSpaces) { @piPos = default; @piVirtualSpaces = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.UpdateViewFrameCaption() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.CenterColumns(global::System.Int32 @iLine, global::System.Int32 @iLeftCol, global::System.Int32 @iColCount) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.EnsureSpanVisible(global::Microsoft.VisualStudio.TextManager.Interop.TextSpan @span) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.PositionCaretForEditing(global::System.Int32 @iLine, global::System.Int32 @cIndentLevels) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetPointOfLineColumn(global::System.Int32 @iLine, global::System.Int32 @iCol, global::Microsoft.VisualStudio.OLE.Interop.POINT[] @ppt) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.GetLineHeight(out global::System.Int32 @piLineHeight) { @piLineHeight = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.HighlightMatchingBrace(global::System.UInt32 @dwFlags, global::System.UInt32 @cSpans, global::Microsoft.VisualStudio.TextManager.Interop.TextSpan[] @rgBaseSpans) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.SendExplicitFocus() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView.SetTopLine(global::System.Int32 @iBaseLine) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }

    /// <summary>The editor adapters service: a view's adapter and back.</summary>
    [Export(typeof(IVsEditorAdaptersFactoryService))]
    public sealed class HostEditorAdapters : IVsEditorAdaptersFactoryService
    {
        public IWpfTextView GetWpfTextView(IVsTextView viewAdapter) => (viewAdapter as HostTextViewAdapter)?.View as IWpfTextView;
        public IVsTextView GetViewAdapter(ITextView textView) => HostTextViewAdapter.Of(textView);

        global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.CreateVsTextBufferAdapter(global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider @serviceProvider) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.CreateVsTextBufferAdapter(global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider @serviceProvider, global::Microsoft.VisualStudio.Utilities.IContentType @contentType) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.CreateVsTextBufferAdapterForSecondaryBuffer(global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider @serviceProvider, global::Microsoft.VisualStudio.Text.ITextBuffer @secondaryBuffer) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.CreateVsTextViewAdapter(global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider @serviceProvider) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.CreateVsTextViewAdapter(global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider @serviceProvider, global::Microsoft.VisualStudio.Text.Editor.ITextViewRoleSet @roles) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.TextManager.Interop.IVsCodeWindow global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.CreateVsCodeWindowAdapter(global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider @serviceProvider) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBufferCoordinator global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.CreateVsTextBufferCoordinatorAdapter() { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.ITextBuffer global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.GetDataBuffer(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @bufferAdapter) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.ITextBuffer global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.GetDocumentBuffer(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @bufferAdapter) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.Editor.IWpfTextViewHost global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.GetWpfTextViewHost(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextView @viewAdapter) { throw new global::System.NotSupportedException(); }
        void global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.SetDataBuffer(global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer @bufferAdapter, global::Microsoft.VisualStudio.Text.ITextBuffer @dataBuffer) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.TextManager.Interop.IVsTextBuffer global::Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService.GetBufferAdapter(global::Microsoft.VisualStudio.Text.ITextBuffer @textBuffer) { throw new global::System.NotSupportedException(); }
    }

    /// <summary>The view of a file is the WPF view Visual Studio's editor gives; under Mono it has no visual element.</summary>
    public sealed partial class ProjectionTextView : IWpfTextView
    {
        public System.Windows.FrameworkElement VisualElement => null;

        event EventHandler<BackgroundBrushChangedEventArgs> IWpfTextView.BackgroundBrushChanged { add { } remove { } }
        event EventHandler<ZoomLevelChangedEventArgs> IWpfTextView.ZoomLevelChanged { add { } remove { } }
        global::System.Windows.Media.Brush global::Microsoft.VisualStudio.Text.Editor.IWpfTextView.Background { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.Editor.IWpfTextViewLineCollection global::Microsoft.VisualStudio.Text.Editor.IWpfTextView.TextViewLines { get => throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.Formatting.IFormattedLineSource global::Microsoft.VisualStudio.Text.Editor.IWpfTextView.FormattedLineSource { get => throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.Formatting.ILineTransformSource global::Microsoft.VisualStudio.Text.Editor.IWpfTextView.LineTransformSource { get => throw new global::System.NotSupportedException(); }
        global::System.Double global::Microsoft.VisualStudio.Text.Editor.IWpfTextView.ZoomLevel { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.Editor.IAdornmentLayer global::Microsoft.VisualStudio.Text.Editor.IWpfTextView.GetAdornmentLayer(global::System.String @name) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.Editor.ISpaceReservationManager global::Microsoft.VisualStudio.Text.Editor.IWpfTextView.GetSpaceReservationManager(global::System.String @name) { throw new global::System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.Formatting.IWpfTextViewLine global::Microsoft.VisualStudio.Text.Editor.IWpfTextView.GetTextViewLineContainingBufferPosition(global::Microsoft.VisualStudio.Text.SnapshotPoint @bufferPosition) { throw new global::System.NotSupportedException(); }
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
        public KeyProcessor GetAssociatedProcessor(IWpfTextView wpfTextView) => new CommandKeyProcessor(wpfTextView);

        private sealed class CommandKeyProcessor : KeyProcessor
        {
            private readonly IWpfTextView view;

            public CommandKeyProcessor(IWpfTextView view) { this.view = view; }

            /// <summary>Typed text goes to the command chain as one TYPECHAR command a character, as the editor sends it.</summary>
            public override void TextInput(System.Windows.Input.TextCompositionEventArgs args)
            {
                foreach (var typed in args.Text)
                    SendCommand(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.TYPECHAR, (ushort)typed);
                args.Handled = true;
            }

            /// <summary>The command goes first to the first target of the chain; its argument is passed as a VARIANT.</summary>
            public void SendCommand(Guid group, uint id, object argument)
            {
                var variant = IntPtr.Zero;
                try
                {
                    if (argument != null)
                    {
                        variant = Marshal.AllocCoTaskMem(16);
                        Marshal.GetNativeVariantForObject(argument, variant);
                    }
                    // A command no target supports does nothing, as a key bound to it does.
                    HostTextViewAdapter.Of(view).FirstCommandTarget.Exec(ref group, id, 0, variant, IntPtr.Zero);
                }
                finally
                {
                    if (variant != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(variant);
                }
            }
        }
    }

    /// <summary>
    /// The completion broker: a triggered session collects the completion sets of the completion sources of the view's
    /// content type at the caret, and stays on the view until it is dismissed.
    /// </summary>
    [Export(typeof(ICompletionBroker))]
    public sealed class HostCompletionBroker : ICompletionBroker
    {
        public static HostCompletionBroker Instance { get; private set; }

        private readonly IEnumerable<Lazy<ICompletionSourceProvider, IDictionary<string, object>>> sourceProviders;

        [ImportingConstructor]
        public HostCompletionBroker([ImportMany] IEnumerable<Lazy<ICompletionSourceProvider, IDictionary<string, object>>> sourceProviders)
        {
            this.sourceProviders = sourceProviders;
            Instance = this;
        }

        public ICompletionSession TriggerCompletion(ITextView textView)
            => TriggerCompletion(textView, textView.TextSnapshot.CreateTrackingPoint(textView.Caret.Position.BufferPosition.Position, PointTrackingMode.Positive), true);

        public ICompletionSession TriggerCompletion(ITextView textView, ITrackingPoint triggerPoint, bool trackCaret)
        {
            var session = CreateCompletionSession(textView, triggerPoint, trackCaret);
            session.Start();
            return session;
        }

        public ICompletionSession CreateCompletionSession(ITextView textView, ITrackingPoint triggerPoint, bool trackCaret)
        {
            var sources = sourceProviders
                .Where(p => p.Metadata.TryGetValue("ContentTypes", out var types) && ((IEnumerable<string>)types).Any(textView.TextBuffer.ContentType.IsOfType))
                .Select(p => p.Value.TryCreateCompletionSource(textView.TextBuffer))
                .Where(s => s != null)
                .ToList();
            var session = new HostCompletionSession(textView, triggerPoint, sources);
            Sessions(textView).Add(session);
            session.Dismissed += (sender, args) => Sessions(textView).Remove(session);
            return session;
        }

        public void DismissAllSessions(ITextView textView)
        {
            foreach (var session in Sessions(textView).ToList())
                session.Dismiss();
        }

        public bool IsCompletionActive(ITextView textView) => Sessions(textView).Count > 0;

        public ReadOnlyCollection<ICompletionSession> GetSessions(ITextView textView) => Sessions(textView).ToList().AsReadOnly();

        private static List<ICompletionSession> Sessions(ITextView textView) => textView.Properties.GetOrCreateSingletonProperty(() => new List<ICompletionSession>());
    }

    /// <summary>A completion session: its sets from the sources, the first one selected.</summary>
    public sealed class HostCompletionSession : ICompletionSession
    {
        private readonly ITrackingPoint triggerPoint;
        private readonly IList<ICompletionSource> sources;
        private readonly ObservableCollection<CompletionSet> sets = new ObservableCollection<CompletionSet>();

        public HostCompletionSession(ITextView textView, ITrackingPoint triggerPoint, IList<ICompletionSource> sources)
        {
            TextView = textView;
            this.triggerPoint = triggerPoint;
            this.sources = sources;
            CompletionSets = new ReadOnlyObservableCollection<CompletionSet>(sets);
        }

        public ITextView TextView { get; }
        public PropertyCollection Properties { get; } = new PropertyCollection();
        public ReadOnlyObservableCollection<CompletionSet> CompletionSets { get; }
        public CompletionSet SelectedCompletionSet { get; set; }
        public bool IsStarted { get; private set; }
        public bool IsDismissed { get; private set; }
        public IIntellisensePresenter Presenter => null;

        public ITrackingPoint GetTriggerPoint(ITextBuffer textBuffer) => textBuffer == triggerPoint.TextBuffer ? triggerPoint : null;
        public SnapshotPoint? GetTriggerPoint(ITextSnapshot textSnapshot) => textSnapshot.TextBuffer == triggerPoint.TextBuffer ? triggerPoint.GetPoint(textSnapshot) : (SnapshotPoint?)null;

        public void Start()
        {
            var collected = new List<CompletionSet>();
            foreach (var source in sources)
                source.AugmentCompletionSession(this, collected);
            foreach (var set in collected)
                sets.Add(set);
            SelectedCompletionSet = sets.FirstOrDefault();
            SelectedCompletionSet?.SelectBestMatch();
            IsStarted = true;
        }

        public void Dismiss()
        {
            if (IsDismissed) return;
            IsDismissed = true;
            Dismissed?.Invoke(this, EventArgs.Empty);
        }

        public void Recalculate() => Recalculated?.Invoke(this, EventArgs.Empty);
        public bool Match() => SelectedCompletionSet?.SelectionStatus?.IsUnique == true;
        public void Collapse() { }
        public void Filter() => SelectedCompletionSet?.Filter();
        public void Commit()
        {
            var completion = SelectedCompletionSet?.SelectionStatus?.Completion;
            if (completion != null)
                SelectedCompletionSet.ApplicableTo.TextBuffer.Replace(SelectedCompletionSet.ApplicableTo.GetSpan(TextView.TextSnapshot), completion.InsertionText);
            Committed?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public event EventHandler<ValueChangedEventArgs<CompletionSet>> SelectedCompletionSetChanged { add { } remove { } }
        public event EventHandler Committed;
        public event EventHandler PresenterChanged { add { } remove { } }
        public event EventHandler Recalculated;
        public event EventHandler Dismissed;
    }
}
