// Stand-ins for the shell's documents as the package reads them: the selection monitor (SVsShellMonitorSelection) that
// tells its listeners which document window is active (DTE.OpenFile, DteSolution.cs, activates it), a document
// window's frame, the project items collection a file is added through, and the object manager with Find Symbol
// Results (SVsObjectManager, SVsObjectSearch): a search asks the registered library for its list and keeps the list's
// lines as the window shows them. Members the package does not call answer E_NOTIMPL or throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>The shell's selection monitor: the active document frame, told to the selection listeners.</summary>
    public sealed class HostMonitorSelection : IVsMonitorSelection
    {
        /// <summary>
        /// Listeners are kept by the cookie they were given, so UnadviseSelectionEvents can remove
        /// one without holding the sink itself; a sink advised twice sits under two cookies and is
        /// told twice.
        /// </summary>
        private readonly Dictionary<uint, IVsSelectionEvents> sinks = new Dictionary<uint, IVsSelectionEvents>();
        /// <summary>
        /// The next cookie to hand out: it starts at 1 and only grows, so no cookie is reused
        /// within one monitor and 0 is never given.
        /// </summary>
        private uint nextCookie = 1;

        /// <summary>
        /// Null until the first Activate; GetCurrentElementValue answers with it, and Activate
        /// passes the previous value to the listeners as the old element.
        /// </summary>
        public HostWindowFrame DocumentFrame { get; private set; }

        /// <summary>Makes the frame the active document frame and tells the listeners.</summary>
        public void Activate(HostWindowFrame frame)
        {
            // The previous frame is kept before the swap because each listener is told both the
            // old and the new frame. Listeners are told even when the same frame is activated
            // again.
            var old = DocumentFrame;
            DocumentFrame = frame;
            // The sinks are copied first because a listener that advises or unadvises inside its
            // callback changes the dictionary, and changing a Dictionary while enumerating it
            // throws.
            foreach (var sink in sinks.Values.ToList())
                sink.OnElementValueChanged((uint)VSConstants.VSSELELEMID.SEID_DocumentFrame, old, frame);
        }

        public int AdviseSelectionEvents(IVsSelectionEvents pSink, out uint pdwCookie)
        {
            // Post-increment: the first caller gets 1 and the counter moves to 2, the next gets 2,
            // and so on.
            pdwCookie = nextCookie++;
            sinks[pdwCookie] = pSink;
            return VSConstants.S_OK;
        }

        public int UnadviseSelectionEvents(uint dwCookie)
        {
            // Removing an unknown or already removed cookie changes nothing and still reports
            // success.
            sinks.Remove(dwCookie);
            return VSConstants.S_OK;
        }

        public int GetCurrentElementValue(uint elementid, out object pvarValue)
        {
            // Only the document frame element has a value; any other element id gets null with
            // S_OK, not an error.
            pvarValue = elementid == (uint)VSConstants.VSSELELEMID.SEID_DocumentFrame ? DocumentFrame : null;
            return VSConstants.S_OK;
        }

        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsMonitorSelection.GetCurrentSelection(out global::System.IntPtr @ppHier, out global::System.UInt32 @pitemid, out global::Microsoft.VisualStudio.Shell.Interop.IVsMultiItemSelect @ppMIS, out global::System.IntPtr @ppSC) { @ppHier = default; @pitemid = default; @ppMIS = default; @ppSC = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsMonitorSelection.GetCmdUIContextCookie(ref global::System.Guid @rguidCmdUI, out global::System.UInt32 @pdwCmdUICookie) { @pdwCmdUICookie = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsMonitorSelection.IsCmdUIContextActive(global::System.UInt32 @dwCmdUICookie, out global::System.Int32 @pfActive) { @pfActive = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsMonitorSelection.SetCmdUIContext(global::System.UInt32 @dwCmdUICookie, global::System.Int32 @fActive) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }

    /// <summary>A document window's frame: its document's path.</summary>
    public sealed class HostWindowFrame : IVsWindowFrame
    {
        /// <summary>
        /// The frame holds the path as given. It is the only state the frame has, and GetProperty
        /// reports it back.
        /// </summary>
        public HostWindowFrame(string filePath) { FilePath = filePath; }

        public string FilePath { get; }

        public int GetProperty(int propid, out object pvar)
        {
            // Only the document moniker property is answered, with the path. Any other property id
            // gives null.
            pvar = propid == (int)__VSFPROPID.VSFPROPID_pszMkDocument ? FilePath : null;
            // Success depends on the value, not on the id: a frame built with a null path answers
            // E_NOTIMPL even for the moniker property.
            return pvar == null ? VSConstants.E_NOTIMPL : VSConstants.S_OK;
        }

        /// <summary>
        /// Showing changes no state. Which frame is active is set only through
        /// HostMonitorSelection.Activate.
        /// </summary>
        public int Show() => VSConstants.S_OK;

        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.Hide() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.IsVisible() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.ShowNoActivate() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.CloseFrame(global::System.UInt32 @grfSaveOptions) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.SetFramePos(global::Microsoft.VisualStudio.Shell.Interop.VSSETFRAMEPOS @dwSFP, ref global::System.Guid @rguidRelativeTo, global::System.Int32 @x, global::System.Int32 @y, global::System.Int32 @cx, global::System.Int32 @cy) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.GetFramePos(global::Microsoft.VisualStudio.Shell.Interop.VSSETFRAMEPOS[] @pdwSFP, out global::System.Guid @pguidRelativeTo, out global::System.Int32 @px, out global::System.Int32 @py, out global::System.Int32 @pcx, out global::System.Int32 @pcy) { @pguidRelativeTo = default; @px = default; @py = default; @pcx = default; @pcy = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.SetProperty(global::System.Int32 @propid, global::System.Object @var) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.GetGuidProperty(global::System.Int32 @propid, out global::System.Guid @pguid) { @pguid = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.SetGuidProperty(global::System.Int32 @propid, ref global::System.Guid @rguid) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.QueryViewInterface(ref global::System.Guid @riid, out global::System.IntPtr @ppv) { @ppv = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame.IsOnScreen(out global::System.Int32 @pfOnScreen) { @pfOnScreen = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }

    /// <summary>The project's items: a file added here becomes an item of the project's hierarchy.</summary>
    public sealed class HostProjectItems : EnvDTE.ProjectItems
    {
        /// <summary>
        /// The hierarchy holds the files. This collection only reads and adds to it, so Count and
        /// enumeration always reflect the hierarchy's current file list.
        /// </summary>
        private readonly HostProjectHierarchy hierarchy;

        public HostProjectItems(HostProjectHierarchy hierarchy) { this.hierarchy = hierarchy; }

        /// <summary>
        /// The owning project comes from the hierarchy, not from this collection.
        /// </summary>
        public EnvDTE.Project ContainingProject => hierarchy.Project;
        public int Count => hierarchy.Files.Count;

        /// <summary>
        /// Each call returns a new HostDteProjectItem wrapping the converted path, not an object
        /// that enumeration later yields.
        /// </summary>
        public EnvDTE.ProjectItem AddFromFile(string FileName)
        {
            // A Windows path: '\\' separates folders there.
            FileName = FileName.Replace('\\', Path.DirectorySeparatorChar);
            // The hierarchy gets the converted path. For example, `Views\Default.dothtml` becomes
            // `Views/Default.dothtml` where '/' is the separator, and is unchanged on Windows.
            hierarchy.AddFile(FileName);
            return new HostDteProjectItem(hierarchy.Dte, FileName);
        }

        /// <summary>
        /// The items are built fresh and lazily on each enumeration, in the order of the
        /// hierarchy's files, so two enumerations give different objects for the same file.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator() => hierarchy.Files.Select(f => new HostDteProjectItem(hierarchy.Dte, f)).GetEnumerator();

        global::System.Object global::EnvDTE.ProjectItems.Parent { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.ProjectItems.DTE { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.ProjectItems.Kind { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItem global::EnvDTE.ProjectItems.Item(global::System.Object @index) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItem global::EnvDTE.ProjectItems.AddFromTemplate(global::System.String @FileName, global::System.String @Name) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItem global::EnvDTE.ProjectItems.AddFromDirectory(global::System.String @Directory) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItem global::EnvDTE.ProjectItems.AddFolder(global::System.String @Name, global::System.String @Kind) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItem global::EnvDTE.ProjectItems.AddFromFileCopy(global::System.String @FilePath) { throw new global::System.NotSupportedException(); }
    }

    /// <summary>The object manager: the simple libraries registered with it, by their GUID.</summary>
    public sealed class HostObjectManager : IVsObjectManager2
    {
        /// <summary>
        /// Libraries are keyed by the GUID each reports about itself. HostFindSymbol looks them up
        /// by the search scope GUID, so a library is found only if its reported GUID equals that
        /// scope.
        /// </summary>
        public Dictionary<Guid, IVsSimpleLibrary2> Libraries { get; } = new Dictionary<Guid, IVsSimpleLibrary2>();

        public int RegisterSimpleLibrary(IVsSimpleLibrary2 pLibrary, out uint pdwCookie)
        {
            // The key is whatever GUID the library reports, so registering a second library with
            // the same GUID replaces the first.
            pLibrary.GetGuid(out var guid);
            Libraries[guid] = pLibrary;
            // The cookie is the dictionary's size after the insert: the first library gets 1 and
            // the second 2. Re-registering an existing GUID leaves the size unchanged, so it gets
            // the same number as an earlier registration.
            pdwCookie = (uint)Libraries.Count;
            return VSConstants.S_OK;
        }

        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsObjectManager2.RegisterLibrary(global::Microsoft.VisualStudio.Shell.Interop.IVsLibrary2 @pLib, out global::System.UInt32 @pdwCookie) { @pdwCookie = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsObjectManager2.UnregisterLibrary(global::System.UInt32 @dwCookie) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsObjectManager2.EnumLibraries(out global::Microsoft.VisualStudio.Shell.Interop.IVsEnumLibraries2 @ppEnum) { @ppEnum = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsObjectManager2.FindLibrary(ref global::System.Guid @guidLibrary, out global::Microsoft.VisualStudio.Shell.Interop.IVsLibrary2 @ppLib) { @ppLib = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsObjectManager2.GetListAndIndex(global::Microsoft.VisualStudio.Shell.Interop.IVsNavInfo @pNavInfo, global::System.UInt32 @dwFlags, out global::Microsoft.VisualStudio.Shell.Interop.IVsObjectList2 @ppList, out global::System.UInt32 @pIndex) { @ppList = default; @pIndex = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsObjectManager2.ParseDataObject(global::Microsoft.VisualStudio.OLE.Interop.IDataObject @pIDataObject, out global::Microsoft.VisualStudio.Shell.Interop.IVsSelectedSymbols @ppSymbols) { @ppSymbols = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsObjectManager2.CreateSimpleBrowseComponentSet(global::System.UInt32 @Type, global::System.Guid[] @rgguidLibs, global::System.UInt32 @ulcLibs, out global::Microsoft.VisualStudio.Shell.Interop.IVsSimpleBrowseComponentSet @ppSet) { @ppSet = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsObjectManager2.CreateProjectReferenceSet(global::System.Object @pProject, out global::Microsoft.VisualStudio.Shell.Interop.IVsSimpleBrowseComponentSet @ppSet) { @ppSet = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsObjectManager2.CreateCombinedBrowseComponentSet(out global::Microsoft.VisualStudio.Shell.Interop.IVsCombinedBrowseComponentSet @ppCombinedSet) { @ppCombinedSet = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }

    /// <summary>
    /// Find Symbol Results: a search in one library asks it for the hierarchy list that matches the criteria and shows
    /// each item's text; <see cref="Results"/> holds the lines of the last search.
    /// </summary>
    public sealed class HostFindSymbol : IVsFindSymbol
    {
        /// <summary>
        /// The manager is held by reference, so a search sees libraries registered after this
        /// object was built.
        /// </summary>
        private readonly HostObjectManager objectManager;

        public HostFindSymbol(HostObjectManager objectManager) { this.objectManager = objectManager; }

        /// <summary>
        /// Holds the lines of the last successful search only. Callers read it after DoSearch
        /// returns S_OK.
        /// </summary>
        public List<string> Results { get; } = new List<string>();

        public int DoSearch(ref Guid guidSymbolScope, VSOBSEARCHCRITERIA2[] pobSrch)
        {
            // The scope GUID picks the single library searched. For an unregistered scope the call
            // fails with E_INVALIDARG before Results is touched.
            if (!objectManager.Libraries.TryGetValue(guidSymbolScope, out var library))
                return VSConstants.E_INVALIDARG;
            // A hierarchy list with the search-filter flag is requested, passing the caller's
            // criteria array through unchanged so the library applies the match itself.
            var hr = library.GetList2((uint)_LIB_LISTTYPE.LLT_HIERARCHY, (uint)_LIB_LISTFLAGS.LLF_USESEARCHFILTER, pobSrch, out var list);
            // A failing HRESULT from the library is returned as it is. Results still holds the
            // previous search's lines then.
            if (ErrorHandler.Failed(hr))
                return hr;
            // Results is cleared only once a list has been obtained, so a failed search never
            // leaves it empty by itself.
            Results.Clear();
            list.GetItemCount(out var count);
            // Indices run from 0 to count minus 1: a list of three items gives the lines for 0, 1
            // and 2, in the list's order.
            for (uint i = 0; i < count; i++)
            {
                // Each line is the item's text with the default tree text options, which is what
                // the Find Symbol Results window shows for it.
                list.GetTextWithOwnership(i, VSTREETEXTOPTIONS.TTO_DEFAULT, out var text);
                Results.Add(text);
            }
            // Success is reported once every line is collected, whatever the count, including an
            // empty list that leaves Results empty.
            return VSConstants.S_OK;
        }

        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsFindSymbol.GetUserOptions(out global::System.Guid @pguidScope, global::Microsoft.VisualStudio.Shell.Interop.VSOBSEARCHCRITERIA2[] @pobSrch) { @pguidScope = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsFindSymbol.SetUserOptions(ref global::System.Guid @guidScope, global::Microsoft.VisualStudio.Shell.Interop.VSOBSEARCHCRITERIA2[] @pobSrch) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }
}
