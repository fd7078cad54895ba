// Stand-in for Visual Studio's solution and project system as the package reads it (IVsSolution, the project's
// IVsHierarchy with its build properties, the project's automation object, and the shell's automation object DTE with
// its undo context; its solution, build and opened files are in DteSolution.cs): a solution holding the web project
// folders the host opened, their files as the projects' items (a file added through the project's items is told to
// the hierarchy's listeners).
// Members the package does not call answer E_NOTIMPL or throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>
    /// Open and Close are the only members that change the projects, and they call the listeners
    /// around that change. A listener that queries the solution during a callback sees the state at
    /// the point of the call described below. The IVsSolution queries answer from Projects and
    /// Directory alone.
    /// </summary>
    public sealed class HostSolution : IVsSolution
    {
        /// <summary>
        /// Listeners by cookie. Events reach them in the dictionary's enumeration order, which .NET
        /// does not specify.
        /// </summary>
        private readonly Dictionary<uint, IVsSolutionEvents> sinks = new Dictionary<uint, IVsSolutionEvents>();
        /// <summary>
        /// Each Advise takes the current value and then moves it on by one, starting at 1, so a
        /// cookie removed by Unadvise is not handed out again by the next advises.
        /// </summary>
        private uint nextCookie = 1;

        /// <summary>
        /// Kept in opening order. GetProjectEnum hands the projects out in this order, and Open
        /// tests the count to tell the first project from later ones.
        /// </summary>
        public List<HostProjectHierarchy> Projects { get; } = new List<HostProjectHierarchy>();
        /// <summary>
        /// The solution folder; null means no solution, and GetProperty and GetSolutionInfo then
        /// give null for both folder and file name. Open sets it from the first project and Close
        /// clears it.
        /// </summary>
        public string Directory { get; set; }

        /// <summary>Adds the project and tells the listeners the solution is open (or, when it already was, the project added).</summary>
        public void Open(HostProjectHierarchy project)
        {
            // Set by the first project only; a later project in another folder does not move it.
            // The project folder ends with a separator, and Path.GetDirectoryName of such a path
            // returns that folder itself, so the separator is trimmed first. C:\src\Web\ becomes
            // C:\src\Web, whose parent C:\src is the solution folder.
            Directory = Directory ?? Path.GetDirectoryName(project.ProjectDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // Added before any listener is called, so a listener that asks for IsSolutionOpen or
            // enumerates projects during the event already finds it.
            Projects.Add(project);
            // Listeners are copied first. A listener that advises or unadvises during its callback
            // would otherwise change the dictionary while it is being enumerated, which throws
            // InvalidOperationException.
            foreach (var sink in sinks.Values.ToList())
            {
                // With the first project the solution counts as newly opened: listeners hear
                // OnAfterOpenSolution with fNewSolution 1, and no OnAfterOpenProject for that
                // project. Each later project brings OnAfterOpenProject with fAdded 1, so opening
                // A then B gives OnAfterOpenSolution, then OnAfterOpenProject(B). The listeners'
                // return codes are not read.
                if (Projects.Count == 1) sink.OnAfterOpenSolution(null, 1);
                else sink.OnAfterOpenProject(project, 1);
            }
        }

        /// <summary>Tells the listeners the solution closes and each project with it, then removes its projects.</summary>
        public void Close()
        {
            // Each listener hears OnBeforeCloseSolution and then OnBeforeCloseProject for every
            // project, with fRemoved 0, before the next listener is called. All of this happens
            // while the projects are still in place, so listeners can still query them. With no
            // projects open, Close still sends both solution events.
            foreach (var sink in sinks.Values.ToList())
            {
                sink.OnBeforeCloseSolution(null);
                foreach (var project in Projects)
                    sink.OnBeforeCloseProject(project, 0);
            }
            // Cleared between the before and after events, so during OnAfterCloseSolution the
            // solution reads as closed.
            Projects.Clear();
            // Reset so that the next Open takes its folder from the first project opened after it.
            Directory = null;
            foreach (var sink in sinks.Values.ToList())
                sink.OnAfterCloseSolution(null);
        }

        /// <summary>
        /// The flags and the type filter are ignored, so every project is enumerated. The
        /// enumerator works on a copy of Projects made now, so projects opened later are not in it.
        /// </summary>
        public int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum)
        {
            ppenum = new HierarchyEnumerator(Projects.Cast<IVsHierarchy>().ToList());
            return VSConstants.S_OK;
        }

        public int GetProperty(int propid, out object pvar)
        {
            switch (propid)
            {
                // True as soon as one project is open, boxed as a bool.
                case (int)__VSPROPID.VSPROPID_IsSolutionOpen: pvar = Projects.Count > 0; return VSConstants.S_OK;
                // The file name is built from the folder, not read from disk: folder C:\src gives
                // C:\src\Solution.sln. With no folder the answer is null but still S_OK.
                case (int)__VSPROPID.VSPROPID_SolutionFileName: pvar = Directory == null ? null : Path.Combine(Directory, "Solution.sln"); return VSConstants.S_OK;
                case (int)__VSPROPID.VSPROPID_SolutionDirectory: pvar = Directory; return VSConstants.S_OK;
                // Any other property id gives E_NOTIMPL with a null value.
                default: pvar = null; return VSConstants.E_NOTIMPL;
            }
        }

        public int GetProjectOfUniqueName(string pszUniqueName, out IVsHierarchy ppHierarchy)
        {
            // Matches UniqueName exactly, case included, in the folder/file form HostDteProject
            // builds, e.g. Web/Web.csproj. No match gives E_FAIL with a null hierarchy.
            ppHierarchy = Projects.FirstOrDefault(p => p.Project.UniqueName == pszUniqueName);
            return ppHierarchy == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int GetProjectOfGuid(ref Guid rguidProjectID, out IVsHierarchy ppHierarchy)
        {
            // Copied to a local because a lambda cannot capture a ref parameter.
            var id = rguidProjectID;
            ppHierarchy = Projects.FirstOrDefault(p => p.ProjectGuid == id);
            return ppHierarchy == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int GetGuidOfProject(IVsHierarchy pHierarchy, out Guid pguidProjectID)
        {
            // Any hierarchy that is not a HostProjectHierarchy, null included, gives Guid.Empty
            // and E_FAIL. A HostProjectHierarchy answers with its GUID even when it is not in
            // Projects.
            pguidProjectID = (pHierarchy as HostProjectHierarchy)?.ProjectGuid ?? Guid.Empty;
            return pHierarchy is HostProjectHierarchy ? VSConstants.S_OK : VSConstants.E_FAIL;
        }

        /// <summary>
        /// Gives the same folder and file name as GetProperty, with no user options file. It always
        /// answers S_OK, even with all three values null when no solution is open.
        /// </summary>
        public int GetSolutionInfo(out string pbstrSolutionDirectory, out string pbstrSolutionFile, out string pbstrUserOptsFile)
        {
            pbstrSolutionDirectory = Directory;
            pbstrSolutionFile = Directory == null ? null : Path.Combine(Directory, "Solution.sln");
            pbstrUserOptsFile = null;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Adding a listener does not replay past events, so one advised after projects were opened
        /// hears nothing about them.
        /// </summary>
        public int AdviseSolutionEvents(IVsSolutionEvents pSink, out uint pdwCookie)
        {
            pdwCookie = nextCookie++;
            sinks[pdwCookie] = pSink;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// An unknown or already removed cookie is ignored, and the call still answers S_OK.
        /// </summary>
        public int UnadviseSolutionEvents(uint dwCookie)
        {
            sinks.Remove(dwCookie);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Creating, renaming, saving or closing solution elements is not possible here. Each such
        /// call returns a failing HRESULT and leaves its out values at their defaults.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.CreateProject(ref global::System.Guid @rguidProjectType, global::System.String @lpszMoniker, global::System.String @lpszLocation, global::System.String @lpszName, global::System.UInt32 @grfCreateFlags, ref global::System.Guid @iidProject, out global::System.IntPtr @ppProject) { @ppProject = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GenerateUniqueProjectName(global::System.String @lpszRoot, out global::System.String @pbstrProjectName) { @pbstrProjectName = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.SaveSolutionElement(global::System.UInt32 @grfSaveOpts, global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @pHier, global::System.UInt32 @docCookie) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.CloseSolutionElement(global::System.UInt32 @grfCloseOpts, global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @pHier, global::System.UInt32 @docCookie) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectOfProjref(global::System.String @pszProjref, out global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @ppHierarchy, out global::System.String @pbstrUpdatedProjref, global::Microsoft.VisualStudio.Shell.Interop.VSUPDATEPROJREFREASON[] @puprUpdateReason) { @ppHierarchy = default; @pbstrUpdatedProjref = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjrefOfProject(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @pHierarchy, out global::System.String @pbstrProjref) { @pbstrProjref = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectInfoOfProjref(global::System.String @pszProjref, global::System.Int32 @propid, out global::System.Object @pvar) { @pvar = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.AddVirtualProject(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @pHierarchy, global::System.UInt32 @grfAddVPFlags) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetItemOfProjref(global::System.String @pszProjref, out global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @ppHierarchy, out global::System.UInt32 @pitemid, out global::System.String @pbstrUpdatedProjref, global::Microsoft.VisualStudio.Shell.Interop.VSUPDATEPROJREFREASON[] @puprUpdateReason) { @ppHierarchy = default; @pitemid = default; @pbstrUpdatedProjref = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjrefOfItem(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @pHierarchy, global::System.UInt32 @itemid, out global::System.String @pbstrProjref) { @pbstrProjref = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetItemInfoOfProjref(global::System.String @pszProjref, global::System.Int32 @propid, out global::System.Object @pvar) { @pvar = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetUniqueNameOfProject(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @pHierarchy, out global::System.String @pbstrUniqueName) { @pbstrUniqueName = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.SetProperty(global::System.Int32 @propid, global::System.Object @var) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.OpenSolutionFile(global::System.UInt32 @grfOpenOpts, global::System.String @pszFilename) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.QueryEditSolutionFile(out global::System.UInt32 @pdwEditResult) { @pdwEditResult = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.CreateSolution(global::System.String @lpszLocation, global::System.String @lpszName, global::System.UInt32 @grfCreateFlags) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectFactory(global::System.UInt32 @dwReserved, global::System.Guid[] @pguidProjectType, global::System.String @pszMkProject, out global::Microsoft.VisualStudio.Shell.Interop.IVsProjectFactory @ppProjectFactory) { @ppProjectFactory = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectTypeGuid(global::System.UInt32 @dwReserved, global::System.String @pszMkProject, out global::System.Guid @pguidProjectType) { @pguidProjectType = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.OpenSolutionViaDlg(global::System.String @pszStartDirectory, global::System.Int32 @fDefaultToAllProjectsFilter) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.AddVirtualProjectEx(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @pHierarchy, global::System.UInt32 @grfAddVPFlags, ref global::System.Guid @rguidProjectID) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.QueryRenameProject(global::Microsoft.VisualStudio.Shell.Interop.IVsProject @pProject, global::System.String @pszMkOldName, global::System.String @pszMkNewName, global::System.UInt32 @dwReserved, out global::System.Int32 @pfRenameCanContinue) { @pfRenameCanContinue = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.OnAfterRenameProject(global::Microsoft.VisualStudio.Shell.Interop.IVsProject @pProject, global::System.String @pszMkOldName, global::System.String @pszMkNewName, global::System.UInt32 @dwReserved) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.RemoveVirtualProject(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @pHierarchy, global::System.UInt32 @grfRemoveVPFlags) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.CreateNewProjectViaDlg(global::System.String @pszExpand, global::System.String @pszSelect, global::System.UInt32 @dwReserved) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetVirtualProjectFlags(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy @pHierarchy, out global::System.UInt32 @pgrfAddVPFlags) { @pgrfAddVPFlags = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GenerateNextDefaultProjectName(global::System.String @pszBaseName, global::System.String @pszLocation, out global::System.String @pbstrProjectName) { @pbstrProjectName = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectFilesInSolution(global::System.UInt32 @grfGetOpts, global::System.UInt32 @cProjects, global::System.String[] @rgbstrProjectNames, out global::System.UInt32 @pcProjectsFetched) { @pcProjectsFetched = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.CanCreateNewProjectAtLocation(global::System.Int32 @fCreateNewSolution, global::System.String @pszFullProjectFilePath, out global::System.Int32 @pfCanCreate) { @pfCanCreate = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }

    /// <summary>
    /// A forward-only cursor over a fixed list of hierarchies, in the COM enumerator style: Next
    /// fills the caller's array and Reset starts again.
    /// </summary>
    internal sealed class HierarchyEnumerator : IEnumHierarchies
    {
        private readonly IList<IVsHierarchy> items;
        /// <summary>
        /// Position of the next hierarchy to hand out. Only Next moves it, and only Reset sets it
        /// back.
        /// </summary>
        private int index;

        /// <summary>
        /// Keeps the list it is given. GetProjectEnum passes a fresh copy, so the list does not
        /// change under the cursor.
        /// </summary>
        public HierarchyEnumerator(IList<IVsHierarchy> items) { this.items = items; }

        /// <summary>
        /// rgelt must have room for celt entries, or the copy throws IndexOutOfRangeException.
        /// </summary>
        public int Next(uint celt, IVsHierarchy[] rgelt, out uint pceltFetched)
        {
            pceltFetched = 0;
            while (pceltFetched < celt && index < items.Count)
                rgelt[pceltFetched++] = items[index++];
            // S_OK only when all celt entries asked for were fetched. With three projects, Next(2)
            // gives two and S_OK; the next Next(2) gives one and S_FALSE. Later calls give none
            // and S_FALSE until Reset, and Next(0) gives S_OK with nothing fetched.
            return pceltFetched == celt ? VSConstants.S_OK : VSConstants.S_FALSE;
        }

        public int Reset()
        {
            index = 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Skip and Clone are not available, so a caller can only walk forward with Next or start
        /// again with Reset.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IEnumHierarchies.Skip(global::System.UInt32 @celt) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IEnumHierarchies.Clone(out global::Microsoft.VisualStudio.Shell.Interop.IEnumHierarchies @ppenum) { @ppenum = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }

    /// <summary>A C# web project over a folder: the root node and one item per file, as siblings.</summary>
    public sealed class HostProjectHierarchy : IVsHierarchy, IVsBuildPropertyStorage
    {
        /// <summary>
        /// Answered only for file items, always with false; the root gives E_NOTIMPL for it.
        /// </summary>
        private const int NonMemberItemPropertyId = -2081;
        private const uint Root = VSConstants.VSITEMID_ROOT;
        /// <summary>
        /// Hierarchy listeners by cookie, kept apart from the solution's listeners. AddFile is the
        /// only member that calls them.
        /// </summary>
        private readonly Dictionary<uint, IVsHierarchyEvents> sinks = new Dictionary<uint, IVsHierarchyEvents>();
        /// <summary>
        /// Counts from 1 in each hierarchy, so two projects can hand out the same cookie values.
        /// </summary>
        private uint nextCookie = 1;

        public HostProjectHierarchy(string projectFilePath, IEnumerable<string> files, HostDte dte)
        {
            Dte = dte;
            ProjectFilePath = projectFilePath;
            // Always ends with a separator, which later code relies on. Path.GetDirectoryName
            // gives none, so C:\src\Web\Web.csproj gives C:\src\Web\ here. HostSolution.Open trims
            // this separator, and a file's namespace is cut at this length.
            ProjectDirectory = Path.GetDirectoryName(projectFilePath) + Path.DirectorySeparatorChar;
            // Copied to a list the hierarchy owns. A file's item id is its position plus one, so
            // Files[0] is item 1. AddFile only appends, so ids already handed out keep naming the
            // same file.
            Files = files.ToList();
            // One automation object per hierarchy. It reads names and paths from the hierarchy
            // when asked rather than copying them now.
            Project = new HostDteProject(this);
        }

        /// <summary>
        /// A new GUID for every hierarchy object, so the same folder gets a different project GUID
        /// each time it is opened. GetGuidProperty, GetGuidOfProject and GetProjectOfGuid all
        /// answer with it.
        /// </summary>
        public Guid ProjectGuid { get; } = Guid.NewGuid();
        public string ProjectFilePath { get; }
        public string ProjectDirectory { get; }
        /// <summary>
        /// The project file name without its extension, e.g. Web for Web.csproj. It also serves as
        /// the caption, the root's default namespace and the AssemblyName.
        /// </summary>
        public string Name => Path.GetFileNameWithoutExtension(ProjectFilePath);
        public IList<string> Files { get; }
        public HostDteProject Project { get; }
        public HostDte Dte { get; }

        /// <summary>
        /// Maps an item id to its path. Only ids 1 to Files.Count are files; 0, larger ids,
        /// VSITEMID_ROOT and VSITEMID_NIL give null, which callers turn into E_INVALIDARG.
        /// </summary>
        private string FileOf(uint itemId) => itemId >= 1 && itemId <= Files.Count ? Files[(int)itemId - 1] : null;

        /// <summary>
        /// The root answers project-level properties, while the files answer tree links, name and
        /// namespace. The root never reaches the file switch below.
        /// </summary>
        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            // Set first so that every failing path returns with pvar null.
            pvar = null;
            if (itemid == Root)
            {
                switch (propid)
                {
                    // ExtObject is how a caller gets from the hierarchy to the EnvDTE project, and
                    // it is the same HostDteProject each time.
                    case (int)__VSHPROPID.VSHPROPID_ExtObject: pvar = Project; return VSConstants.S_OK;
                    // The same framework for every project; HostProjectProperties reads it through
                    // this case.
                    case (int)__VSHPROPID4.VSHPROPID_TargetFrameworkMoniker: pvar = ".NETFramework,Version=v4.8"; return VSConstants.S_OK;
                    // The folder with its trailing separator, e.g. C:\src\Web\.
                    case (int)__VSHPROPID.VSHPROPID_ProjectDir: pvar = ProjectDirectory; return VSConstants.S_OK;
                    case (int)__VSHPROPID.VSHPROPID_DefaultNamespace: pvar = Name; return VSConstants.S_OK;
                    case (int)__VSHPROPID.VSHPROPID_Name:
                    case (int)__VSHPROPID.VSHPROPID_Caption: pvar = Name; return VSConstants.S_OK;
                    // The first child is item 1 when there is a file; otherwise it is -1, the int
                    // form of VSITEMID_NIL. Ids are boxed as int.
                    case (int)__VSHPROPID.VSHPROPID_FirstChild: pvar = Files.Count > 0 ? 1 : -1; return VSConstants.S_OK;
                    default: return VSConstants.E_NOTIMPL;
                }
            }
            var file = FileOf(itemid);
            // An id that is neither the root nor a file fails before any property is read.
            if (file == null) return VSConstants.E_INVALIDARG;
            switch (propid)
            {
                case NonMemberItemPropertyId: pvar = false; return VSConstants.S_OK;
                // Files have no children. Every file sits directly under the root, even one in a
                // subfolder, and folders are not items.
                case (int)__VSHPROPID.VSHPROPID_FirstChild: pvar = -1; return VSConstants.S_OK;
                // Siblings run in Files order. With three files, item 1 gives 2, item 2 gives 3,
                // and item 3 gives -1, the end of the list.
                case (int)__VSHPROPID.VSHPROPID_NextSibling: pvar = itemid < Files.Count ? (int)itemid + 1 : -1; return VSConstants.S_OK;
                case (int)__VSHPROPID.VSHPROPID_Name:
                // Only the file name, so C:\src\Web\Views\Page.dothtml gives Page.dothtml.
                case (int)__VSHPROPID.VSHPROPID_Caption: pvar = Path.GetFileName(file); return VSConstants.S_OK;
                case (int)__VSHPROPID.VSHPROPID_DefaultNamespace:
                    // Takes the file's folder relative to the project folder. With
                    // ProjectDirectory C:\src\Web\ (11 characters) and file
                    // C:\src\Web\Views\Admin\Page.dothtml, the folder C:\src\Web\Views\Admin cut
                    // at 10 gives \Views\Admin, trimmed to Views\Admin, so the namespace is
                    // Web.Views.Admin. Cutting at Length - 1 lets a file directly in the project
                    // folder work: its folder C:\src\Web has 10 characters, the cut is empty, and
                    // the namespace is Web. Every file is assumed to lie under ProjectDirectory.
                    var folder = Path.GetDirectoryName(file).Substring(ProjectDirectory.Length - 1).Trim(Path.DirectorySeparatorChar);
                    pvar = folder.Length == 0 ? Name : Name + "." + folder.Replace(Path.DirectorySeparatorChar, '.');
                    return VSConstants.S_OK;
                default: return VSConstants.E_NOTIMPL;
            }
        }

        public int GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            // Only the root's ProjectIDGuid is known. Every other pair gives Guid.Empty, and that
            // empty value is what turns the answer into E_NOTIMPL.
            pguid = propid == (int)__VSHPROPID.VSHPROPID_ProjectIDGuid && itemid == Root ? ProjectGuid : Guid.Empty;
            return pguid == Guid.Empty ? VSConstants.E_NOTIMPL : VSConstants.S_OK;
        }

        public int GetCanonicalName(uint itemid, out string pbstrName)
        {
            // The root's canonical name is the project file path, and a file's is its full path as
            // stored in Files. An unknown id gives null and E_INVALIDARG.
            pbstrName = itemid == Root ? ProjectFilePath : FileOf(itemid);
            return pbstrName == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        /// <summary>The build properties of an SDK-style project: output under bin/, a library named as the project.</summary>
        public int GetPropertyValue(string pszPropName, string pszConfigName, uint storage, out string pbstrPropValue)
        {
            // The configuration name and storage kind are ignored, so every configuration gets the
            // same answers.
            switch (pszPropName)
            {
                // These paths are relative to the project folder and end with a separator, e.g.
                // bin\ on Windows.
                case "OutputPath": pbstrPropValue = "bin" + Path.DirectorySeparatorChar; return VSConstants.S_OK;
                case "IntermediateOutputPath": pbstrPropValue = "obj" + Path.DirectorySeparatorChar; return VSConstants.S_OK;
                // Same as Name: Web for Web.csproj.
                case "AssemblyName": pbstrPropValue = Name; return VSConstants.S_OK;
                case "OutputType": pbstrPropValue = "Library"; return VSConstants.S_OK;
                default: pbstrPropValue = null; return VSConstants.E_NOTIMPL;
            }
        }

        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.SetSite(global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider @psp) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.GetSite(out global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider @ppSP) { @ppSP = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.QueryClose(out global::System.Int32 @pfCanClose) { @pfCanClose = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        /// <summary>
        /// HostSolution.Close never calls this. Closing the solution only tells the listeners and
        /// drops the project from the list.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Close() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.SetGuidProperty(global::System.UInt32 @itemid, global::System.Int32 @propid, ref global::System.Guid @rguid) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        /// <summary>
        /// Nothing can be set through the hierarchy; every value above is either computed or fixed.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.SetProperty(global::System.UInt32 @itemid, global::System.Int32 @propid, global::System.Object @var) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.GetNestedHierarchy(global::System.UInt32 @itemid, ref global::System.Guid @iidHierarchyNested, out global::System.IntPtr @ppHierarchyNested, out global::System.UInt32 @pitemidNested) { @ppHierarchyNested = default; @pitemidNested = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        /// <summary>
        /// There is no way from a path back to an item id; FileOf goes only from id to path.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.ParseCanonicalName(global::System.String @pszName, out global::System.UInt32 @pitemid) { @pitemid = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Unused0() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        /// <summary>
        /// Uses the same cookie scheme as HostSolution.AdviseSolutionEvents. A listener gets no
        /// events for files already in Files.
        /// </summary>
        public int AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie)
        {
            pdwCookie = nextCookie++;
            sinks[pdwCookie] = pEventSink;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// An unknown cookie is ignored, and the call still answers S_OK.
        /// </summary>
        public int UnadviseHierarchyEvents(uint dwCookie)
        {
            sinks.Remove(dwCookie);
            return VSConstants.S_OK;
        }

        /// <summary>Adds a file as an item of the project and tells the listeners.</summary>
        public void AddFile(string filePath)
        {
            // Appended, so the new file takes item id Files.Count. Nothing checks for duplicates
            // or touches the disk, so adding the same path twice gives it two ids.
            Files.Add(filePath);
            // Listeners are copied for the same reason as in HostSolution.Open. Each one hears
            // OnItemAdded with the root as parent, the former last file as previous sibling
            // (VSITEMID_NIL when the new file is the first) and the new id. With two files already
            // present, AddFile gives OnItemAdded(root, 2, 3).
            foreach (var sink in sinks.Values.ToList())
                sink.OnItemAdded(Root, Files.Count > 1 ? (uint)Files.Count - 1 : VSConstants.VSITEMID_NIL, (uint)Files.Count);
        }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Unused1() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Unused2() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Unused3() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Unused4() { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        /// <summary>
        /// Build properties are read-only: setting or removing them and reading or writing item
        /// attributes all fail.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsBuildPropertyStorage.SetPropertyValue(global::System.String @pszPropName, global::System.String @pszConfigName, global::System.UInt32 @storage, global::System.String @pszPropValue) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsBuildPropertyStorage.RemoveProperty(global::System.String @pszPropName, global::System.String @pszConfigName, global::System.UInt32 @storage) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsBuildPropertyStorage.GetItemAttribute(global::System.UInt32 @item, global::System.String @pszAttributeName, out global::System.String @pbstrAttributeValue) { @pbstrAttributeValue = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsBuildPropertyStorage.SetItemAttribute(global::System.UInt32 @item, global::System.String @pszAttributeName, global::System.String @pszAttributeValue) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }

    /// <summary>The project's automation object (what the hierarchy's ExtObject is in Visual Studio).</summary>
    public sealed class HostDteProject : EnvDTE.Project
    {
        private readonly HostProjectHierarchy hierarchy;

        /// <summary>
        /// Keeps the hierarchy. The properties below read from it when asked, so their values
        /// follow the hierarchy.
        /// </summary>
        public HostDteProject(HostProjectHierarchy hierarchy) { this.hierarchy = hierarchy; }

        /// <summary>
        /// Renaming is not supported, so the name always follows the project file name.
        /// </summary>
        public string Name { get => hierarchy.Name; set => throw new NotSupportedException(); }
        public string FullName => hierarchy.ProjectFilePath;
        /// <summary>
        /// FullName and FileName are both the full project file path.
        /// </summary>
        public string FileName => hierarchy.ProjectFilePath;
        /// <summary>
        /// The project's folder name, a forward slash, then the file name: C:\src\Web\Web.csproj
        /// gives Web/Web.csproj. HostSolution.GetProjectOfUniqueName matches on exactly this
        /// string.
        /// </summary>
        public string UniqueName => Path.GetFileName(Path.GetDirectoryName(hierarchy.ProjectFilePath)) + "/" + Path.GetFileName(hierarchy.ProjectFilePath);
        /// <summary>
        /// The same project-kind GUID for every project, as a braced upper-case string. A
        /// comparison with it must use that form or ignore case.
        /// </summary>
        public string Kind => "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        /// <summary>
        /// Built anew from the hierarchy on each read, so a property Value set through one read is
        /// gone at the next.
        /// </summary>
        public EnvDTE.Properties Properties => new HostProjectProperties(hierarchy);
        /// <summary>The VSLangProj project with its references (set when the project opens).</summary>
        public object Object { get; set; }
        /// <summary>
        /// A new items object over the same hierarchy on each read.
        /// </summary>
        public EnvDTE.ProjectItems ProjectItems => new HostProjectItems(hierarchy);
        /// <summary>
        /// Null, so a caller asking for the active configuration gets nothing to read.
        /// </summary>
        public EnvDTE.ConfigurationManager ConfigurationManager => null;

        void global::EnvDTE.Project.SaveAs(global::System.String @NewFileName) { throw new global::System.NotSupportedException(); }
        /// <summary>The folder project has no project file to write.</summary>
        public void Save(string FileName = "") { }
        void global::EnvDTE.Project.Delete() { throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Project.IsDirty { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Projects global::EnvDTE.Project.Collection { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.Project.DTE { get => throw new global::System.NotSupportedException(); }
        object EnvDTE.Project.get_Extender(string ExtenderName) => throw new NotSupportedException();
        global::System.Object global::EnvDTE.Project.ExtenderNames { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.Project.ExtenderCATID { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Project.Saved { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Globals global::EnvDTE.Project.Globals { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItem global::EnvDTE.Project.ParentProjectItem { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.CodeModel global::EnvDTE.Project.CodeModel { get => throw new global::System.NotSupportedException(); }
    }

    /// <summary>
    /// The shell's automation object (DTE) as the package reads it through the global service provider: its undo
    /// context, version, Output window, and (DteSolution.cs) its solution, build events, opened files and the active
    /// document; the other members throw.
    /// </summary>
    public sealed partial class HostDte : EnvDTE80.DTE2
    {
        /// <summary>
        /// UndoContext and Solution are each built once per DTE and given this DTE, so every caller
        /// shares one undo state and one solution object.
        /// </summary>
        public HostDte()
        {
            UndoContext = new HostUndoContext(this);
            Solution = new HostDteSolution(this);
        }

        /// <summary>
        /// The same HostUndoContext on every read, so once one caller has opened it, any other Open
        /// throws until Close.
        /// </summary>
        public EnvDTE.UndoContext UndoContext { get; }

        /// <summary>The version of Visual Studio the host plays (2022).</summary>
        public string Version => "17.0";

        /// <summary>The Output window (DTE2.ToolWindows.OutputWindow).</summary>
        public HostOutputWindow OutputWindow { get; } = new HostOutputWindow();

        global::System.String global::EnvDTE80.DTE2.Name { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.DTE2.FileName { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE80.DTE2.CommandBars { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Windows global::EnvDTE80.DTE2.Windows { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.AddIns global::EnvDTE80.DTE2.AddIns { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Window global::EnvDTE80.DTE2.MainWindow { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Window global::EnvDTE80.DTE2.ActiveWindow { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.vsDisplay global::EnvDTE80.DTE2.DisplayMode { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Commands global::EnvDTE80.DTE2.Commands { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.SelectedItems global::EnvDTE80.DTE2.SelectedItems { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.DTE2.CommandLineArguments { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE80.DTE2.DTE { get => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::EnvDTE80.DTE2.LocaleID { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.WindowConfigurations global::EnvDTE80.DTE2.WindowConfigurations { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Documents global::EnvDTE80.DTE2.Documents { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Globals global::EnvDTE80.DTE2.Globals { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.StatusBar global::EnvDTE80.DTE2.StatusBar { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.DTE2.FullName { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE80.DTE2.UserControl { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ObjectExtenders global::EnvDTE80.DTE2.ObjectExtenders { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Find global::EnvDTE80.DTE2.Find { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.vsIDEMode global::EnvDTE80.DTE2.Mode { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ItemOperations global::EnvDTE80.DTE2.ItemOperations { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Macros global::EnvDTE80.DTE2.Macros { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE80.DTE2.ActiveSolutionProjects { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE80.DTE2.MacrosIDE { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.DTE2.RegistryRoot { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE80.DTE2.Application { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ContextAttributes global::EnvDTE80.DTE2.ContextAttributes { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.SourceControl global::EnvDTE80.DTE2.SourceControl { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE80.DTE2.SuppressUI { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Debugger global::EnvDTE80.DTE2.Debugger { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.DTE2.Edition { get => throw new global::System.NotSupportedException(); }
        /// <summary>
        /// A new HostToolWindows on each read, always over the one OutputWindow, so text written to
        /// a pane through one read is still there at the next.
        /// </summary>
        public EnvDTE80.ToolWindows ToolWindows => new HostToolWindows(OutputWindow);
        void global::EnvDTE80.DTE2.Quit() { throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE80.DTE2.GetObject(global::System.String @Name) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.Properties global::EnvDTE80.DTE2.get_Properties(global::System.String @Category, global::System.String @Page) { throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE80.DTE2.get_IsOpenFile(global::System.String @ViewKind, global::System.String @FileName) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE80.DTE2.ExecuteCommand(global::System.String @CommandName, global::System.String @CommandArgs) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.wizardResult global::EnvDTE80.DTE2.LaunchWizard(global::System.String @VSZFile, ref global::System.Object[] @ContextParams) { throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE80.DTE2.SatelliteDllPath(global::System.String @Path, global::System.String @Name) { throw new global::System.NotSupportedException(); }
        global::System.UInt32 global::EnvDTE80.DTE2.GetThemeColor(global::EnvDTE80.vsThemeColors @Element) { throw new global::System.NotSupportedException(); }
        /// <summary>
        /// The members of EnvDTE.DTE are implemented apart from those of DTE2, so a caller holding
        /// either interface meets the same throwing members.
        /// </summary>
        global::System.String global::EnvDTE.DTE.Name { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.DTE.FileName { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.DTE.CommandBars { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Windows global::EnvDTE.DTE.Windows { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.AddIns global::EnvDTE.DTE.AddIns { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Window global::EnvDTE.DTE.MainWindow { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Window global::EnvDTE.DTE.ActiveWindow { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.vsDisplay global::EnvDTE.DTE.DisplayMode { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Commands global::EnvDTE.DTE.Commands { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.SelectedItems global::EnvDTE.DTE.SelectedItems { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.DTE.CommandLineArguments { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.DTE.DTE { get => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::EnvDTE.DTE.LocaleID { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.WindowConfigurations global::EnvDTE.DTE.WindowConfigurations { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Documents global::EnvDTE.DTE.Documents { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Globals global::EnvDTE.DTE.Globals { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.StatusBar global::EnvDTE.DTE.StatusBar { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.DTE.FullName { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.DTE.UserControl { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ObjectExtenders global::EnvDTE.DTE.ObjectExtenders { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Find global::EnvDTE.DTE.Find { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.vsIDEMode global::EnvDTE.DTE.Mode { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ItemOperations global::EnvDTE.DTE.ItemOperations { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Macros global::EnvDTE.DTE.Macros { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.DTE.ActiveSolutionProjects { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.DTE.MacrosIDE { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.DTE.RegistryRoot { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.DTE.Application { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ContextAttributes global::EnvDTE.DTE.ContextAttributes { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.SourceControl global::EnvDTE.DTE.SourceControl { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.DTE.SuppressUI { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Debugger global::EnvDTE.DTE.Debugger { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.DTE.Edition { get => throw new global::System.NotSupportedException(); }
        void global::EnvDTE.DTE.Quit() { throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.DTE.GetObject(global::System.String @Name) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.Properties global::EnvDTE.DTE.get_Properties(global::System.String @Category, global::System.String @Page) { throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.DTE.get_IsOpenFile(global::System.String @ViewKind, global::System.String @FileName) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.DTE.ExecuteCommand(global::System.String @CommandName, global::System.String @CommandArgs) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.wizardResult global::EnvDTE.DTE.LaunchWizard(global::System.String @VSZFile, ref global::System.Object[] @ContextParams) { throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.DTE.SatelliteDllPath(global::System.String @Path, global::System.String @Name) { throw new global::System.NotSupportedException(); }
    }

    /// <summary>
    /// The shell's undo context: one named context at a time, opened and closed by the caller (the edits made while it
    /// is open are one undo unit in Visual Studio; the host keeps no undo history).
    /// </summary>
    public sealed class HostUndoContext : EnvDTE.UndoContext
    {
        /// <summary>
        /// The DTE that owns this context; DTE and Parent both return it.
        /// </summary>
        private readonly HostDte dte;

        public HostUndoContext(HostDte dte) { this.dte = dte; }

        /// <summary>
        /// Open and Close each check this flag first and then flip it, so contexts cannot nest.
        /// </summary>
        public bool IsOpen { get; private set; }
        public bool IsStrict { get; private set; }
        /// <summary>
        /// Set by SetAborted and cleared only by the next Open. Close leaves it as it is, so a
        /// caller can still read it after closing.
        /// </summary>
        public bool IsAborted { get; private set; }
        /// <summary>
        /// Keeps the last opened name after Close, until the next Open replaces it.
        /// </summary>
        public string Name { get; private set; }
        public EnvDTE.DTE DTE => dte;
        public EnvDTE.DTE Parent => dte;

        public void Open(string Name, bool Strict = false)
        {
            // A second Open before Close throws and names the context that is already open.
            // Open("Edit A") followed by Open("Edit B") fails with a message about Edit A, and the
            // first context stays open.
            if (IsOpen) throw new InvalidOperationException($"The undo context {this.Name} is already open.");
            // The parameter hides the property, hence this.Name.
            this.Name = Name;
            IsStrict = Strict;
            // Clears any aborted flag a previous context may have left.
            IsAborted = false;
            IsOpen = true;
        }

        public void Close()
        {
            // Closing when no context is open throws, so each Close must pair with one successful
            // Open.
            if (!IsOpen) throw new InvalidOperationException("No undo context is open.");
            // Only the open flag changes. Name, IsStrict and IsAborted keep the values of the
            // context just closed.
            IsOpen = false;
        }

        /// <summary>
        /// Does not check IsOpen and does not close the context. With no undo history kept, nothing
        /// is rolled back.
        /// </summary>
        public void SetAborted() => IsAborted = true;
    }

    /// <summary>The shell's automation state: the host never runs inside an automation (macro or test) call.</summary>
    public sealed class HostExtensibility : EnvDTE.IVsExtensibility
    {
        /// <summary>
        /// 0 is the false answer, and the call has no other effect.
        /// </summary>
        public int IsInAutomationFunction() => 0;

        void global::EnvDTE.IVsExtensibility.get_Properties(global::EnvDTE.ISupportVSProperties @pParent, global::System.Object @pdispPropObj, out global::EnvDTE.Properties @ppProperties) { @ppProperties = default; throw new global::System.NotSupportedException(); }
        global::EnvDTE.wizardResult global::EnvDTE.IVsExtensibility.RunWizardFile(global::System.String @bstrWizFilename, global::System.IntPtr @hwndOwner, ref global::System.Object[] @vContextParams) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.TextBuffer global::EnvDTE.IVsExtensibility.Get_TextBuffer(global::System.Object @pVsTextStream, global::EnvDTE.IExtensibleObjectSite @pParent) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.IVsExtensibility.EnterAutomationFunction() { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.IVsExtensibility.ExitAutomationFunction() { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.IVsExtensibility.GetUserControl(out global::System.Boolean @fUserControl) { @fUserControl = default; throw new global::System.NotSupportedException(); }
        void global::EnvDTE.IVsExtensibility.SetUserControl(global::System.Boolean @fUserControl) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.IVsExtensibility.SetUserControlUnlatched(global::System.Boolean @fUserControl) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.IVsExtensibility.LockServer(global::System.Boolean @__MIDL_0010) { throw new global::System.NotSupportedException(); }
        global::System.Int32 global::EnvDTE.IVsExtensibility.GetLockCount() { throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.IVsExtensibility.TestForShutdown() { throw new global::System.NotSupportedException(); }
        global::EnvDTE.Globals global::EnvDTE.IVsExtensibility.GetGlobalsObject(global::System.Object @ExtractFrom) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.ConfigurationManager global::EnvDTE.IVsExtensibility.GetConfigMgr(global::System.Object @pIVsProject, global::System.UInt32 @itemid) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.IVsExtensibility.FireMacroReset() { throw new global::System.NotSupportedException(); }
        global::EnvDTE.Document global::EnvDTE.IVsExtensibility.GetDocumentFromDocCookie(global::System.Int32 @lDocCookie) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.IVsExtensibility.IsMethodDisabled(ref global::System.Guid @pGUID, global::System.Int32 @dispid) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.IVsExtensibility.SetSuppressUI(global::System.Boolean @In) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.IVsExtensibility.GetSuppressUI(ref global::System.Boolean @pOut) { throw new global::System.NotSupportedException(); }
    }
}
