// Stand-ins for what Visual Studio's editor gives a view when it opens: the view's adapter (IVsTextView) with its chain of
// command filters, whose last target is the editor's own (it turns the standard editor commands into the editor's
// command arguments, runs the command handlers of the content type, then types the text and starts or filters
// completion); the editor adapters service that maps a view to its adapter and back; and the call of every view creation
// listener of the content type when a view opens.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>The editor adapters service: the adapter of each view the host opened, and the view of each adapter.</summary>
    [Export(typeof(IVsEditorAdaptersFactoryService))]
    [Export(typeof(EditorAdapters))]
    public sealed class EditorAdapters : IVsEditorAdaptersFactoryService
    {
        private readonly Dictionary<ITextView, HostVsTextView> adapters = new Dictionary<ITextView, HostVsTextView>();

        [Import]
        internal IAsyncCompletionBroker CompletionBroker { get; set; }

        /// <summary>
        /// What Visual Studio does when a view opens: the view gets its adapter, then every view creation listener of the
        /// file's content type (and of the view's roles) is called with it.
        /// </summary>
        public static HostVsTextView ViewCreated(VisualStudioHost host, IWpfTextView view, Microsoft.VisualStudio.Utilities.IContentType contentType)
        {
            var service = host.Get<EditorAdapters>();
            var adapter = new HostVsTextView(view, new EditorCommandTarget(host, view, service.CompletionBroker));
            service.adapters[view] = adapter;
            foreach (var listener in VisualStudioHost.ForContentType(host.ExportProvider.GetExports<IVsTextViewCreationListener, IDictionary<string, object>>(), contentType)
                         .Where(e => (!e.Metadata.ContainsKey("TextViewRoles") || view.Roles.ContainsAny(Jobs.Strings(e.Metadata, "TextViewRoles")))))
            {
                listener.Value.VsTextViewCreated(adapter);
            }
            return adapter;
        }

        public IWpfTextView GetWpfTextView(IVsTextView viewAdapter) => (viewAdapter as HostVsTextView)?.View;
        public IVsTextView GetViewAdapter(ITextView textView) => adapters.TryGetValue(textView, out var adapter) ? adapter : null;

        IVsTextBuffer IVsEditorAdaptersFactoryService.CreateVsTextBufferAdapter(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider) => throw new NotSupportedException();
        IVsTextBuffer IVsEditorAdaptersFactoryService.CreateVsTextBufferAdapter(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, Microsoft.VisualStudio.Utilities.IContentType contentType) => throw new NotSupportedException();
        IVsTextBuffer IVsEditorAdaptersFactoryService.CreateVsTextBufferAdapterForSecondaryBuffer(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, ITextBuffer secondaryBuffer) => throw new NotSupportedException();
        IVsTextBufferCoordinator IVsEditorAdaptersFactoryService.CreateVsTextBufferCoordinatorAdapter() => throw new NotSupportedException();
        IVsTextView IVsEditorAdaptersFactoryService.CreateVsTextViewAdapter(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider) => throw new NotSupportedException();
        IVsTextView IVsEditorAdaptersFactoryService.CreateVsTextViewAdapter(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, ITextViewRoleSet roles) => throw new NotSupportedException();
        IVsCodeWindow IVsEditorAdaptersFactoryService.CreateVsCodeWindowAdapter(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider) => throw new NotSupportedException();
        ITextBuffer IVsEditorAdaptersFactoryService.GetDataBuffer(IVsTextBuffer bufferAdapter) => throw new NotSupportedException();
        ITextBuffer IVsEditorAdaptersFactoryService.GetDocumentBuffer(IVsTextBuffer bufferAdapter) => throw new NotSupportedException();
        IWpfTextViewHost IVsEditorAdaptersFactoryService.GetWpfTextViewHost(IVsTextView viewAdapter) => throw new NotSupportedException();
        void IVsEditorAdaptersFactoryService.SetDataBuffer(IVsTextBuffer bufferAdapter, ITextBuffer dataBuffer) => throw new NotSupportedException();
        IVsTextBuffer IVsEditorAdaptersFactoryService.GetBufferAdapter(ITextBuffer textBuffer) => throw new NotSupportedException();
    }

    /// <summary>
    /// The adapter of a view: commands sent to it (as to Visual Studio's adapter, an IOleCommandTarget) go through its
    /// command filters, the last added first; the editor's own target is last. Its other members are not kept here.
    /// </summary>
    public sealed class HostVsTextView : IVsTextView, IOleCommandTarget
    {
        private IOleCommandTarget first;
        private readonly Dictionary<IOleCommandTarget, IOleCommandTarget> nextOf = new Dictionary<IOleCommandTarget, IOleCommandTarget>();

        public HostVsTextView(IWpfTextView view, IOleCommandTarget editorTarget)
        {
            View = view;
            first = editorTarget;
        }

        public IWpfTextView View { get; }

        /// <summary>Sends a command to the view as Visual Studio does: to the first target of its chain.</summary>
        public int Exec(Guid group, uint id, IntPtr pvaIn) => first.Exec(ref group, id, 0, pvaIn, IntPtr.Zero);

        /// <summary>
        /// A command's status as Visual Studio asks the chain for it (from its first target), with the target that
        /// answered: the last one from which the chain still reports the command supported (those before pass it on).
        /// </summary>
        public string QueryStatus(Guid group, uint id)
        {
            uint Status(IOleCommandTarget target)
            {
                var commands = new[] { new OLECMD { cmdID = id } };
                var commandGroup = group;
                return target.QueryStatus(ref commandGroup, 1, commands, IntPtr.Zero) == VSConstants.S_OK ? commands[0].cmdf : 0;
            }
            var chain = new List<IOleCommandTarget> { first };
            while (nextOf.TryGetValue(chain.Last(), out var next))
                chain.Add(next);
            var status = Status(first);
            if ((status & (uint)OLECMDF.OLECMDF_SUPPORTED) == 0)
                return "not supported";
            var answeredBy = chain.Last(t => (Status(t) & (uint)OLECMDF.OLECMDF_SUPPORTED) != 0);
            return ((status & (uint)OLECMDF.OLECMDF_ENABLED) != 0 ? "enabled" : "disabled") + " by " + answeredBy.GetType().Name;
        }
        int IOleCommandTarget.Exec(ref Guid group, uint id, uint options, IntPtr pvaIn, IntPtr pvaOut) => first.Exec(ref group, id, options, pvaIn, pvaOut);
        int IOleCommandTarget.QueryStatus(ref Guid group, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText) => first.QueryStatus(ref group, cCmds, prgCmds, pCmdText);

        public int AddCommandFilter(IOleCommandTarget pNewCmdTarg, out IOleCommandTarget ppNextCmdTarg)
        {
            ppNextCmdTarg = first;
            nextOf[pNewCmdTarg] = first;
            first = pNewCmdTarg;
            return VSConstants.S_OK;
        }

        public int RemoveCommandFilter(IOleCommandTarget pCmdTarg)
        {
            if (first != pCmdTarg)
                return VSConstants.E_FAIL;
            first = nextOf[pCmdTarg];
            nextOf.Remove(pCmdTarg);
            return VSConstants.S_OK;
        }

        int IVsTextView.Initialize(IVsTextLines pBuffer, IntPtr hwndParent, uint InitFlags, INITVIEW[] pInitView) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.CloseView() { return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetCaretPos(out int piLine, out int piColumn) { piLine = default; piColumn = default; return VSConstants.E_NOTIMPL; }
        int IVsTextView.SetCaretPos(int iLine, int iColumn) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetSelectionSpan(TextSpan[] pSpan) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetSelection(out int piAnchorLine, out int piAnchorCol, out int piEndLine, out int piEndCol) { piAnchorLine = default; piAnchorCol = default; piEndLine = default; piEndCol = default; return VSConstants.E_NOTIMPL; }
        int IVsTextView.SetSelection(int iAnchorLine, int iAnchorCol, int iEndLine, int iEndCol) { return VSConstants.E_NOTIMPL; }
        TextSelMode IVsTextView.GetSelectionMode() {  throw new NotSupportedException(); }
        int IVsTextView.SetSelectionMode(TextSelMode iSelMode) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.ClearSelection(int fMoveToAnchor) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.CenterLines(int iTopLine, int iCount) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetSelectedText(out string pbstrText) { pbstrText = default; return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetSelectionDataObject(out IDataObject ppIDataObject) { ppIDataObject = default; return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetTextStream(int iTopLine, int iTopCol, int iBottomLine, int iBottomCol, out string pbstrText) { pbstrText = default; return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetBuffer(out IVsTextLines ppBuffer) { ppBuffer = default; return VSConstants.E_NOTIMPL; }
        int IVsTextView.SetBuffer(IVsTextLines pBuffer) { return VSConstants.E_NOTIMPL; }
        IntPtr IVsTextView.GetWindowHandle() {  throw new NotSupportedException(); }
        int IVsTextView.GetScrollInfo(int iBar, out int piMinUnit, out int piMaxUnit, out int piVisibleUnits, out int piFirstVisibleUnit) { piMinUnit = default; piMaxUnit = default; piVisibleUnits = default; piFirstVisibleUnit = default; return VSConstants.E_NOTIMPL; }
        int IVsTextView.SetScrollPosition(int iBar, int iFirstVisibleUnit) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.UpdateCompletionStatus(IVsCompletionSet pCompSet, uint dwFlags) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.UpdateTipWindow(IVsTipWindow pTipWindow, uint dwFlags) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetWordExtent(int iLine, int iCol, uint dwFlags, TextSpan[] pSpan) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.RestrictViewRange(int iMinLine, int iMaxLine, IVsViewRangeClient pClient) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.ReplaceTextOnLine(int iLine, int iStartCol, int iCharsToReplace, string pszNewText, int iNewLen) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetLineAndColumn(int iPos, out int piLine, out int piIndex) { piLine = default; piIndex = default; return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetNearestPosition(int iLine, int iCol, out int piPos, out int piVirtualSpaces) { piPos = default; piVirtualSpaces = default; return VSConstants.E_NOTIMPL; }
        int IVsTextView.UpdateViewFrameCaption() { return VSConstants.E_NOTIMPL; }
        int IVsTextView.CenterColumns(int iLine, int iLeftCol, int iColCount) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.EnsureSpanVisible(TextSpan span) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.PositionCaretForEditing(int iLine, int cIndentLevels) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetPointOfLineColumn(int iLine, int iCol, POINT[] ppt) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.GetLineHeight(out int piLineHeight) { piLineHeight = default; return VSConstants.E_NOTIMPL; }
        int IVsTextView.HighlightMatchingBrace(uint dwFlags, uint cSpans, TextSpan[] rgBaseSpans) { return VSConstants.E_NOTIMPL; }
        int IVsTextView.SendExplicitFocus() { return VSConstants.E_NOTIMPL; }
        int IVsTextView.SetTopLine(int iBaseLine) { return VSConstants.E_NOTIMPL; }
    }
}

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>
    /// The editor's target at the end of a view's command chain: the standard editor commands (typing, Enter, Tab, Backspace,
    /// Complete Word, List Members) become the editor's command arguments and go through the command handlers of the file's content
    /// type (Format Document: of the view's buffer, as the format job runs it), ordered and chained (among them the HTML editor's
    /// completion handler, which keeps the legacy sessions); what no handler takes is typed. Once a character is typed, the
    /// completion session of the view is filtered, or one is triggered.
    /// </summary>
    public sealed class EditorCommandTarget : IOleCommandTarget
    {
        private readonly VisualStudioHost host;
        private readonly IWpfTextView view;
        private readonly IAsyncCompletionBroker completionBroker;

        /// <summary>The commands this target carries out (and so reports supported).</summary>
        private static readonly VSConstants.VSStd2KCmdID[] Commands =
        {
            VSConstants.VSStd2KCmdID.TYPECHAR, VSConstants.VSStd2KCmdID.RETURN, VSConstants.VSStd2KCmdID.TAB, VSConstants.VSStd2KCmdID.BACKSPACE,
            VSConstants.VSStd2KCmdID.COMPLETEWORD, VSConstants.VSStd2KCmdID.SHOWMEMBERLIST, VSConstants.VSStd2KCmdID.FORMATDOCUMENT,
        };

        public EditorCommandTarget(VisualStudioHost host, IWpfTextView view, IAsyncCompletionBroker completionBroker)
        {
            this.host = host;
            this.view = view;
            this.completionBroker = completionBroker;
        }

        private ITextBuffer SubjectBuffer => view.TextDataModel.DocumentBuffer;

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (pguidCmdGroup != VSConstants.VSStd2K)
                return (int)Constants.OLECMDERR_E_NOTSUPPORTED;
            switch ((VSConstants.VSStd2KCmdID)nCmdID)
            {
                case VSConstants.VSStd2KCmdID.TYPECHAR:
                    var typedChar = (char)(ushort)Marshal.GetObjectForNativeVariant(pvaIn);
                    Execute(new TypeCharCommandArgs(view, SubjectBuffer, typedChar), () => Type(typedChar.ToString()));
                    UpdateCompletion(new CompletionTrigger(CompletionTriggerReason.Insertion, view.TextSnapshot, typedChar));
                    return VSConstants.S_OK;
                case VSConstants.VSStd2KCmdID.RETURN:
                    Execute(new ReturnKeyCommandArgs(view, SubjectBuffer), () => Type(Environment.NewLine));
                    return VSConstants.S_OK;
                case VSConstants.VSStd2KCmdID.TAB:
                    Execute(new TabKeyCommandArgs(view, SubjectBuffer), () => Type("\t"));
                    return VSConstants.S_OK;
                case VSConstants.VSStd2KCmdID.BACKSPACE:
                    Execute(new BackspaceKeyCommandArgs(view, SubjectBuffer), DeleteBack);
                    completionBroker.GetSession(view)?.OpenOrUpdate(new CompletionTrigger(CompletionTriggerReason.Backspace, view.TextSnapshot), view.Caret.Position.BufferPosition, CancellationToken.None);
                    return VSConstants.S_OK;
                case VSConstants.VSStd2KCmdID.COMPLETEWORD:
                    Execute(new CommitUniqueCompletionListItemCommandArgs(view, SubjectBuffer), () => { });
                    return VSConstants.S_OK;
                case VSConstants.VSStd2KCmdID.SHOWMEMBERLIST:
                    Execute(new InvokeCompletionListCommandArgs(view, SubjectBuffer), () => { });
                    return VSConstants.S_OK;
                case VSConstants.VSStd2KCmdID.FORMATDOCUMENT:
                    Execute(new FormatDocumentCommandArgs(view, view.TextBuffer), () => { });
                    return VSConstants.S_OK;
                default:
                    return (int)Constants.OLECMDERR_E_NOTSUPPORTED;
            }
        }

        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (pguidCmdGroup != VSConstants.VSStd2K || !prgCmds.Take((int)cCmds).All(c => Commands.Contains((VSConstants.VSStd2KCmdID)c.cmdID)))
                return (int)Constants.OLECMDERR_E_NOTSUPPORTED;
            for (var i = 0; i < cCmds; i++)
                prgCmds[i].cmdf = (uint)(OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED);
            return VSConstants.S_OK;
        }

        private void Execute<T>(T args, Action typeText) where T : Microsoft.VisualStudio.Text.Editor.Commanding.EditorCommandArgs
            => Jobs.ExecuteCommand(host, args, typeText);

        private void Type(string text)
        {
            view.TextBuffer.Insert(view.Caret.Position.BufferPosition.Position, text);
        }

        /// <summary>Deletes the character before the caret (at a line's start, the line break before it).</summary>
        private void DeleteBack()
        {
            var caret = view.Caret.Position.BufferPosition;
            var line = caret.GetContainingLine();
            if (caret.Position > 0)
                view.TextBuffer.Delete(Span.FromBounds(caret == line.Start ? caret.Snapshot.GetLineFromLineNumber(line.LineNumber - 1).End : caret - 1, caret));
        }

        private void UpdateCompletion(CompletionTrigger trigger)
        {
            var caret = view.Caret.Position.BufferPosition;
            var session = completionBroker.GetSession(view) ?? completionBroker.TriggerCompletion(view, trigger, caret, CancellationToken.None);
            session?.OpenOrUpdate(trigger, caret, CancellationToken.None);
        }
    }
}
