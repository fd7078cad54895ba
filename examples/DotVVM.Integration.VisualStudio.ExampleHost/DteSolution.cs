// Stand-in for the parts of the shell's automation object (DTE) that the package's UI-testing handlers call: the
// solution (open a solution file or a web project folder, its projects, find an item; its project templates are in
// DteSolution.Templates.cs), its build (the projects' compilations in the workspace emitted into their output folders,
// reported through the build events), and files opened into the stand-in editor as windows, the one opened or
// activated last being the active view and the active document (told to the selection listeners, Documents.cs).
// Members the package does not call throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class HostDte
    {
        /// <summary>The host whose workspace and editor the solution and the files open into.</summary>
        public VisualStudioHost Host { get; set; }

        public EnvDTE.Solution Solution { get; }
        /// <summary>
        /// One events object lives as long as this HostDte, so handlers attached to its BuildEvents
        /// stay attached across builds, and BuildProjects can cast BuildEvents back to
        /// HostBuildEvents to raise them.
        /// </summary>
        public EnvDTE.Events Events { get; } = new HostDteEvents();

        /// <summary>The files open in the stand-in editor, and the one whose view is active.</summary>
        public Dictionary<string, OpenDocument> OpenDocuments { get; } = new Dictionary<string, OpenDocument>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set by Activate; cleared by the solution's Close and by closing the active file's
        /// project item. ActiveDocument is derived from it, so a null view means no active
        /// document.
        /// </summary>
        public OpenDocument ActiveView { get; set; }

        /// <summary>The document of the active window.</summary>
        public EnvDTE.Document ActiveDocument => ActiveView == null ? null : new HostDteProjectItem(this, ActiveView.FilePath);

        /// <summary>
        /// Opens the file into the stand-in editor (a file already open keeps its window) and activates its window, as
        /// Visual Studio's editor opens it.
        /// </summary>
        public EnvDTE.Window OpenFile(string ViewKind, string FileName)
        {
            // Normalizing to a full path lets a relative and an absolute spelling of one file
            // share a key; the dictionary also ignores case, so "A.dothtml" and "a.dothtml" share
            // one window.
            var path = Path.GetFullPath(FileName);
            // Only a file not yet open is loaded through OpenDocument.Open; opening it again
            // reuses the existing OpenDocument, so its view and text are kept.
            if (!OpenDocuments.TryGetValue(path, out var document))
                OpenDocuments[path] = document = OpenDocument.Open(Host, path);
            // Activation runs on every call, so reopening an already open file also makes it the
            // active view and raises the selection change again.
            Activate(document);
            return new HostDteWindow(this, document);
        }

        /// <summary>Makes the file's view the active one and tells the selection listeners its window is the active document frame.</summary>
        public void Activate(OpenDocument document)
        {
            // The active view is set before the selection listeners are told, so a listener that
            // reads ActiveDocument during the notification already sees the new file.
            ActiveView = document;
            // The frame carries only the file path, which is how listeners learn which document
            // became active.
            Host.Selection.Activate(new HostWindowFrame(document.FilePath));
        }
    }

    /// <summary>The solution: a solution file's projects, or one web project folder, opened into the host.</summary>
    public sealed partial class HostDteSolution : EnvDTE.Solution, EnvDTE.Projects
    {
        /// <summary>
        /// The HostDte whose Host holds the projects and whose OpenDocuments and ActiveView Close
        /// resets.
        /// </summary>
        private readonly HostDte dte;
        /// <summary>
        /// The full path of the .sln opened last, or null when a project folder was opened directly
        /// or the solution was closed; FileName falls back to a derived name while this is null.
        /// </summary>
        private string fileName;

        public HostDteSolution(HostDte dte)
        {
            this.dte = dte;
            // One build object is created per solution and handed out unchanged, so its BuildState
            // and LastBuildInfo persist from one build to the next.
            SolutionBuild = new HostSolutionBuild(dte);
        }

        public EnvDTE.SolutionBuild SolutionBuild { get; }
        /// <summary>
        /// Open is true as soon as the host's solution holds at least one project, whether it came
        /// from a .sln or from a single folder.
        /// </summary>
        public bool IsOpen => dte.Host.Solution.Projects.Count > 0;
        /// <summary>
        /// Without an opened .sln, the name is the host solution's directory plus "Solution.sln".
        /// For example, a directory of C:\w gives C:\w\Solution.sln, and no directory at all gives
        /// an empty string.
        /// </summary>
        public string FileName => fileName ?? (dte.Host.Solution.Directory == null ? "" : Path.Combine(dte.Host.Solution.Directory, "Solution.sln"));
        public EnvDTE.Projects Projects => this;
        public int Count => dte.Host.Solution.Projects.Count;

        /// <summary>A .sln file opens the C# projects it lists (each project's folder); any other path is a project folder.</summary>
        public void Open(string FileName)
        {
            // Both branches below work on the full path, so the solution directory and the
            // relative project paths resolve against it rather than against the current directory.
            var path = Path.GetFullPath(FileName);
            // Starts as the single folder to open; a .sln replaces this list with its project
            // folders.
            var folders = new List<string> { path };
            if (path.EndsWith(".sln", StringComparison.OrdinalIgnoreCase))
            {
                fileName = path;
                // The solution directory is set before the project paths are resolved, because the
                // Select below combines each relative path with it.
                dte.Host.Solution.Directory = Path.GetDirectoryName(path);
                // Each match takes the third quoted value of a Project("...") = "Name", "path"
                // line, and only when it ends in .csproj. For a line whose path is
                // src\Web\Web.csproj, backslashes become the platform separator, the path is
                // combined with the solution directory, and the folder <dir>/src/Web is opened.
                // Solution folders and other project kinds do not match.
                folders = Regex.Matches(File.ReadAllText(path), @"^Project\(""[^""]*""\)\s*=\s*""[^""]*"",\s*""([^""]+\.csproj)""", RegexOptions.Multiline)
                    .Cast<Match>()
                    .Select(m => Path.GetDirectoryName(Path.Combine(dte.Host.Solution.Directory, m.Groups[1].Value.Replace('\\', Path.DirectorySeparatorChar))))
                    .ToList();
            }
            // Projects open in the order the .sln lists them, and that order is the one Item(int),
            // enumeration and Build follow.
            foreach (var folder in folders)
                WebProject.Open(dte.Host, folder);
        }

        /// <summary>Closes the open files and the projects (the files are never saved by the host).</summary>
        public void Close(bool SaveFirst = false)
        {
            // Every open view is closed before the dictionary is emptied, so no OpenDocument is
            // left with a live view.
            foreach (var document in dte.OpenDocuments.Values)
                document.TextView.Close();
            dte.OpenDocuments.Clear();
            // Clearing the active view makes ActiveDocument return null. The selection listeners
            // are not told.
            dte.ActiveView = null;
            // The host's project list is emptied here, so IsOpen and Count drop to zero.
            dte.Host.Solution.Close();
            var workspace = dte.Host.Workspace;
            // The project ids are read once from CurrentSolution, and RemoveProject is folded over
            // them one at a time, starting from that same immutable solution. The result, with no
            // projects, is then set as the workspace's solution.
            workspace.SetSolution(workspace.CurrentSolution.ProjectIds.Aggregate(workspace.CurrentSolution, (s, id) => s.RemoveProject(id)));
            // Resetting the name makes FileName fall back to the directory-based name until
            // another .sln is opened.
            fileName = null;
        }

        /// <summary>The project item of a file of an open project.</summary>
        public EnvDTE.ProjectItem FindProjectItem(string FileName)
        {
            // The lookup is on the normalized path, and the returned item is built from that same
            // path, so its FullName is absolute even for a relative argument.
            var path = Path.GetFullPath(FileName);
            // A file counts only when some open project lists it in Files, compared
            // case-insensitively. A file outside every project gives null, not an item.
            return dte.Host.Solution.Projects.Any(p => p.Files.Contains(path, StringComparer.OrdinalIgnoreCase)) ? new HostDteProjectItem(dte, path) : null;
        }

        /// <summary>
        /// A string is matched against UniqueName or Name, and the first project in host order
        /// wins; no match makes First throw InvalidOperationException. Any other index is cast to
        /// int and counted from 1, as in DTE collections, so Item(1) is Projects[0].
        /// </summary>
        public EnvDTE.Project Item(object index) => index is string name
            ? dte.Host.Solution.Projects.Select(p => p.Project).First(p => p.UniqueName == name || p.Name == name)
            : dte.Host.Solution.Projects[(int)index - 1].Project;

        /// <summary>
        /// Enumeration yields the HostDteProject objects in the host's project order, the same
        /// order Item(int) uses.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator() => dte.Host.Solution.Projects.Select(p => p.Project).GetEnumerator();

        /// <summary>
        /// The solution's path is available only through FileName, because the FullName member
        /// among these throws.
        /// </summary>
        global::EnvDTE.DTE global::EnvDTE._Solution.DTE { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE._Solution.Parent { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Properties global::EnvDTE._Solution.Properties { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE._Solution.IsDirty { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE._Solution.get_TemplatePath(global::System.String @ProjectType) { throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE._Solution.FullName { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE._Solution.Saved { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Globals global::EnvDTE._Solution.Globals { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.AddIns global::EnvDTE._Solution.AddIns { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE._Solution.get_Extender(global::System.String @ExtenderName) { throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE._Solution.ExtenderNames { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE._Solution.ExtenderCATID { get => throw new global::System.NotSupportedException(); }
        void global::EnvDTE._Solution.SaveAs(global::System.String @FileName) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.Project global::EnvDTE._Solution.AddFromFile(global::System.String @FileName, global::System.Boolean @Exclusive) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE._Solution.Remove(global::EnvDTE.Project @proj) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE._Solution.Create(global::System.String @Destination, global::System.String @Name) { throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE._Solution.ProjectItemsTemplatePath(global::System.String @ProjectKind) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.Projects.Parent { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.Projects.DTE { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Properties global::EnvDTE.Projects.Properties { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.Projects.Kind { get => throw new global::System.NotSupportedException(); }
    }

    /// <summary>
    /// The solution's build: each project's compilation in the workspace emitted into its output folder with its
    /// references, a project failing when it has errors; the build events tell the listeners each project's result, as Visual Studio's build does.
    /// </summary>
    public sealed class HostSolutionBuild : EnvDTE.SolutionBuild, EnvDTE.SolutionConfiguration
    {
        /// <summary>
        /// The HostDte that supplies the host's projects, its workspace and the shared build
        /// events.
        /// </summary>
        private readonly HostDte dte;

        public HostSolutionBuild(HostDte dte) { this.dte = dte; }

        /// <summary>
        /// The build is its own active configuration, so the SolutionConfiguration members are
        /// reached through this same object, and of them only Name answers.
        /// </summary>
        public EnvDTE.SolutionConfiguration ActiveConfiguration => this;
        /// <summary>
        /// The single configuration name; BuildProjects passes it as both the project and the
        /// solution configuration in each project's events.
        /// </summary>
        public string Name => "Debug";
        /// <summary>
        /// NotStarted until the first build, InProgress while BuildProjects runs, and Done
        /// afterwards. It is set before the begin and done events are raised, so a handler reading
        /// it sees the matching state.
        /// </summary>
        public EnvDTE.vsBuildState BuildState { get; private set; } = EnvDTE.vsBuildState.vsBuildStateNotStarted;
        /// <summary>
        /// The number of projects that failed in the last build. It is reset to zero at each start,
        /// so one failing project out of three leaves 1.
        /// </summary>
        public int LastBuildInfo { get; private set; }

        /// <summary>
        /// Every open project is built in the host's order. The build runs synchronously, so it has
        /// finished when the call returns, whatever WaitForBuildToFinish says.
        /// </summary>
        public void Build(bool WaitForBuildToFinish = false) => BuildProjects(dte.Host.Solution.Projects.Select(p => p.Project));

        /// <summary>Builds the project of the unique name; as in Visual Studio, a name the solution lacks fails.</summary>
        public void BuildProject(string SolutionConfiguration, string ProjectUniqueName, bool WaitForBuildToFinish = false)
            => BuildProjects(new[] { dte.Host.Solution.Projects.Select(p => p.Project).FirstOrDefault(p => p.UniqueName == ProjectUniqueName)
                ?? throw new ArgumentException($"The solution has no project {ProjectUniqueName}.", nameof(ProjectUniqueName)) });

        private void BuildProjects(IEnumerable<HostDteProject> projects)
        {
            // The cast holds because the events object is created with a HostBuildEvents, as the
            // initializers above show.
            var events = (HostBuildEvents)dte.Events.BuildEvents;
            BuildState = EnvDTE.vsBuildState.vsBuildStateInProgress;
            events.RaiseBuildBegin();
            // The failure count is reset only after the begin event, so a handler of OnBuildBegin
            // still reads the previous build's count.
            LastBuildInfo = 0;
            // The projects are copied into a list first, so the loop walks a fixed set even though
            // the sequence is drawn lazily from the host's live project list.
            foreach (var project in projects.ToList())
            {
                // The workspace project is found by exact, case-sensitive equality of its FilePath
                // with the DTE project's FullName. A project missing from the workspace makes
                // First throw, and the build stops before the done events.
                var success = Emit(dte.Host.Workspace.CurrentSolution.Projects.First(p => p.FilePath == project.FullName));
                // Only a failing project raises the count; a successful one leaves it unchanged.
                if (!success)
                    LastBuildInfo++;
                // Each project's pair of events is raised right after its own emit, before the
                // next project is compiled.
                events.RaiseProjectDone(project.UniqueName, Name, success);
            }
            // The state is Done before OnBuildDone fires, even when some projects failed;
            // LastBuildInfo is what tells a failure apart.
            BuildState = EnvDTE.vsBuildState.vsBuildStateDone;
            events.RaiseBuildDone();
        }

        /// <summary>
        /// Visual Studio's build of one project: its assembly is emitted into the output path and the references the
        /// framework lacks are copied beside it. False when the compilation has errors.
        /// </summary>
        private static bool Emit(Project project)
        {
            // The output path comes from the workspace project; its folder receives both the
            // assembly and its copied references.
            var output = project.OutputFilePath;
            // The assembly is emitted into memory first, so a compilation with errors never
            // touches the files already in the output folder.
            var assembly = new MemoryStream();
            // The compilation is awaited by blocking, which keeps the whole build synchronous for
            // the caller of Build.
            var result = project.GetCompilationAsync().GetAwaiter().GetResult().Emit(assembly);
            // On errors, no folder is created and no file is written or copied; the project is
            // simply reported as failed.
            if (!result.Success)
                return false;
            // The output folder is created on the first successful build; CreateDirectory does
            // nothing when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(output));
            // The bytes are written through Replace, so the old assembly is swapped whole and
            // never partly overwritten.
            Replace(output, file => File.WriteAllBytes(file, assembly.ToArray()));
            // The folder of the core library marks the framework's own assemblies; references
            // located there are not copied.
            var frameworkFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);
            // Only references backed by a file on disk are considered, and the folder comparison
            // is an exact string match. A reference from any other folder is copied with its
            // dependencies.
            foreach (var reference in project.MetadataReferences.OfType<PortableExecutableReference>()
                         .Where(r => Path.GetDirectoryName(r.FilePath) != frameworkFolder))
                CopyLocal(reference.FilePath, Path.GetDirectoryName(output));
            return true;
        }

        /// <summary>
        /// Writes a new file in place of the old one (a view compiler still reading the old file keeps its copy).
        /// </summary>
        private static void Replace(string file, Action<string> write)
        {
            // The content goes first to a sibling file; for example, bin/Web.dll is written as
            // bin/Web.dll.new and only then moved over bin/Web.dll.
            var written = file + ".new";
            write(written);
            // Deleting the old file before the move lets File.Move succeed, since Move does not
            // overwrite an existing target.
            if (File.Exists(file))
                File.Delete(file);
            File.Move(written, file);
        }

        /// <summary>Copies the assembly and, recursively, the assemblies it references that lie beside it.</summary>
        private static void CopyLocal(string assembly, string outputFolder)
        {
            // The copy keeps the source's file name in the output folder.
            var target = Path.Combine(outputFolder, Path.GetFileName(assembly));
            // A target at least as new as the source is left alone, so unchanged references are
            // not copied again on every build, and their dependencies are not walked again either.
            if (File.Exists(target) && File.GetLastWriteTimeUtc(target) >= File.GetLastWriteTimeUtc(assembly)) return;
            // The copy goes through Replace, like the project's own assembly.
            Replace(target, file => File.Copy(assembly, file));
            // The PEReader owns the opened stream and disposes it with the reader, so the source
            // file is released after its references are read.
            using (var reader = new PEReader(File.OpenRead(assembly)))
            {
                var metadata = reader.GetMetadataReader();
                // Each assembly reference in the metadata yields its simple name, without version
                // or culture, which is then looked up as a file.
                foreach (var name in metadata.AssemblyReferences.Select(r => metadata.GetString(metadata.GetAssemblyReference(r).Name)))
                {
                    // A dependency is looked for only beside the referencing assembly, as name +
                    // ".dll". A reference to Newtonsoft.Json from a file in C:\pkg looks for
                    // C:\pkg\Newtonsoft.Json.dll.
                    var dependency = Path.Combine(Path.GetDirectoryName(assembly), name + ".dll");
                    // A name with no such file is skipped, so framework assemblies and anything
                    // resolved from elsewhere stop the recursion.
                    if (File.Exists(dependency))
                        CopyLocal(dependency, outputFolder);
                }
            }
        }

        /// <summary>
        /// The SolutionConfiguration members among these are reached through ActiveConfiguration as
        /// well, because it returns this object.
        /// </summary>
        global::EnvDTE.DTE global::EnvDTE.SolutionBuild.DTE { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Solution global::EnvDTE.SolutionBuild.Parent { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.BuildDependencies global::EnvDTE.SolutionBuild.BuildDependencies { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.SolutionBuild.StartupProjects { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.SolutionConfigurations global::EnvDTE.SolutionBuild.SolutionConfigurations { get => throw new global::System.NotSupportedException(); }
        void global::EnvDTE.SolutionBuild.Debug() { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.SolutionBuild.Deploy(global::System.Boolean @WaitForDeployToFinish) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.SolutionBuild.Clean(global::System.Boolean @WaitForCleanToFinish) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.SolutionBuild.Run() { throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.SolutionConfiguration.DTE { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.SolutionConfigurations global::EnvDTE.SolutionConfiguration.Collection { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.SolutionContexts global::EnvDTE.SolutionConfiguration.SolutionContexts { get => throw new global::System.NotSupportedException(); }
        void global::EnvDTE.SolutionConfiguration.Delete() { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.SolutionConfiguration.Activate() { throw new global::System.NotSupportedException(); }
    }

    /// <summary>The automation events: only the build events.</summary>
    public sealed class HostDteEvents : EnvDTE.Events
    {
        /// <summary>
        /// The one BuildEvents instance that HostSolutionBuild casts back to raise its events.
        /// Listeners attach here, and it is never replaced.
        /// </summary>
        public EnvDTE.BuildEvents BuildEvents { get; } = new HostBuildEvents();

        /// <summary>
        /// Every event source other than BuildEvents throws, so a listener can subscribe only to
        /// build events.
        /// </summary>
        global::EnvDTE.CommandBarEvents global::EnvDTE.Events.get_CommandBarEvents(global::System.Object @CommandBarControl) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.CommandEvents global::EnvDTE.Events.get_CommandEvents(global::System.String @Guid, global::System.Int32 @ID) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.SelectionEvents global::EnvDTE.Events.SelectionEvents { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.SolutionEvents global::EnvDTE.Events.SolutionEvents { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.WindowEvents global::EnvDTE.Events.get_WindowEvents(global::EnvDTE.Window @WindowFilter) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.OutputWindowEvents global::EnvDTE.Events.get_OutputWindowEvents(global::System.String @Pane) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.FindEvents global::EnvDTE.Events.FindEvents { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.TaskListEvents global::EnvDTE.Events.get_TaskListEvents(global::System.String @Filter) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTEEvents global::EnvDTE.Events.DTEEvents { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DocumentEvents global::EnvDTE.Events.get_DocumentEvents(global::EnvDTE.Document @Document) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItemsEvents global::EnvDTE.Events.SolutionItemsEvents { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItemsEvents global::EnvDTE.Events.MiscFilesEvents { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DebuggerEvents global::EnvDTE.Events.DebuggerEvents { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.TextEditorEvents global::EnvDTE.Events.get_TextEditorEvents(global::EnvDTE.TextDocument @TextDocumentFilter) { throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.Events.GetObject(global::System.String @Name) { throw new global::System.NotSupportedException(); }
    }

    /// <summary>The build events, raised by the host's build.</summary>
    public sealed class HostBuildEvents : EnvDTE.BuildEvents
    {
        /// <summary>
        /// Each event is raised only by the methods below, and the null-conditional calls make a
        /// build with no subscribers a no-op for events.
        /// </summary>
        public event EnvDTE._dispBuildEvents_OnBuildBeginEventHandler OnBuildBegin;
        public event EnvDTE._dispBuildEvents_OnBuildDoneEventHandler OnBuildDone;
        public event EnvDTE._dispBuildEvents_OnBuildProjConfigBeginEventHandler OnBuildProjConfigBegin;
        public event EnvDTE._dispBuildEvents_OnBuildProjConfigDoneEventHandler OnBuildProjConfigDone;

        /// <summary>
        /// The begin event always reports a solution-wide build action, even when BuildProject
        /// builds a single project.
        /// </summary>
        public void RaiseBuildBegin() => OnBuildBegin?.Invoke(EnvDTE.vsBuildScope.vsBuildScopeSolution, EnvDTE.vsBuildAction.vsBuildActionBuild);

        public void RaiseProjectDone(string project, string configuration, bool success)
        {
            // Begin and done are raised back to back after the project has already been built. The
            // platform is always "Any CPU", and the configuration is passed both as the project's
            // and as the solution's configuration.
            OnBuildProjConfigBegin?.Invoke(project, configuration, "Any CPU", configuration);
            // The done event adds the success flag from the emit, so a project with compilation
            // errors arrives here as false.
            OnBuildProjConfigDone?.Invoke(project, configuration, "Any CPU", configuration, success);
        }

        /// <summary>
        /// Raised once per build, after every project's events, with the same scope and action as
        /// the begin event.
        /// </summary>
        public void RaiseBuildDone() => OnBuildDone?.Invoke(EnvDTE.vsBuildScope.vsBuildScopeSolution, EnvDTE.vsBuildAction.vsBuildActionBuild);
    }

    /// <summary>A file of an open project (its item and, open in the stand-in editor, its document).</summary>
    public sealed class HostDteProjectItem : EnvDTE.ProjectItem, EnvDTE.Document
    {
        /// <summary>
        /// The HostDte whose OpenDocuments and host projects decide what this item reports; the
        /// item itself holds no state but the path.
        /// </summary>
        private readonly HostDte dte;
        private readonly string path;

        public HostDteProjectItem(HostDte dte, string path)
        {
            this.dte = dte;
            this.path = path;
        }

        /// <summary>
        /// The file name comes from the stored path. Through the ProjectItem interface, Name is the
        /// explicit member below, which throws; this getter answers through Document and through
        /// the class itself.
        /// </summary>
        public string Name => Path.GetFileName(path);
        public string FullName => path;
        /// <summary>
        /// The same object serves as the document, but only while the file is open; otherwise the
        /// result is null.
        /// </summary>
        public EnvDTE.Document Document => dte.OpenDocuments.ContainsKey(path) ? this : null;
        public EnvDTE.ProjectItem ProjectItem => this;
        /// <summary>
        /// The first open project whose Files list the path, compared case-insensitively, owns the
        /// item; a file listed by no project gives null.
        /// </summary>
        public EnvDTE.Project ContainingProject => dte.Host.Solution.Projects.FirstOrDefault(p => p.Files.Contains(path, StringComparer.OrdinalIgnoreCase))?.Project;

        /// <summary>Open in any view: the stand-in editor has one view a file.</summary>
        public bool get_IsOpen(string ViewKind = "{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}") => dte.OpenDocuments.ContainsKey(path);

        /// <summary>Closes the file's view (the host never saves).</summary>
        public void Close(EnvDTE.vsSaveChanges Save = EnvDTE.vsSaveChanges.vsSaveChangesPrompt)
        {
            // Closing a file that is not open does nothing.
            if (dte.OpenDocuments.TryGetValue(path, out var document))
            {
                // The entry is removed before its view is closed, so the file no longer counts as
                // open once the view closes.
                dte.OpenDocuments.Remove(path);
                document.TextView.Close();
                // Only when this file was the active one is the active view cleared, and the
                // selection listeners are not told; closing another file leaves the active view in
                // place.
                if (dte.ActiveView == document)
                    dte.ActiveView = null;
            }
        }

        /// <summary>
        /// These members are reachable only through the ProjectItem and Document interfaces, and
        /// the Name in this list is why a ProjectItem-typed caller cannot read the name.
        /// </summary>
        global::System.Boolean global::EnvDTE.ProjectItem.IsDirty { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.ProjectItem.get_FileNames(global::System.Int16 @index) { throw new global::System.NotSupportedException(); }
        global::System.Int16 global::EnvDTE.ProjectItem.FileCount { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.ProjectItem.Name { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItems global::EnvDTE.ProjectItem.Collection { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Properties global::EnvDTE.ProjectItem.Properties { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.ProjectItem.DTE { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.ProjectItem.Kind { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItems global::EnvDTE.ProjectItem.ProjectItems { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.ProjectItem.Object { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.ProjectItem.get_Extender(global::System.String @ExtenderName) { throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.ProjectItem.ExtenderNames { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.ProjectItem.ExtenderCATID { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.ProjectItem.Saved { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ConfigurationManager global::EnvDTE.ProjectItem.ConfigurationManager { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.FileCodeModel global::EnvDTE.ProjectItem.FileCodeModel { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Project global::EnvDTE.ProjectItem.SubProject { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.ProjectItem.SaveAs(global::System.String @NewFileName) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.Window global::EnvDTE.ProjectItem.Open(global::System.String @ViewKind) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.ProjectItem.Remove() { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.ProjectItem.ExpandView() { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.ProjectItem.Save(global::System.String @FileName) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.ProjectItem.Delete() { throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.Document.DTE { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.Document.Kind { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Documents global::EnvDTE.Document.Collection { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Window global::EnvDTE.Document.ActiveWindow { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.Document.Path { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Document.ReadOnly { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Document.Saved { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Windows global::EnvDTE.Document.Windows { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.Document.Selection { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.Document.get_Extender(global::System.String @ExtenderName) { throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.Document.ExtenderNames { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.Document.ExtenderCATID { get => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::EnvDTE.Document.IndentSize { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.Document.Language { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::EnvDTE.Document.TabSize { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.Document.Type { get => throw new global::System.NotSupportedException(); }
        void global::EnvDTE.Document.Activate() { throw new global::System.NotSupportedException(); }
        global::EnvDTE.Window global::EnvDTE.Document.NewWindow() { throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Document.Redo() { throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Document.Undo() { throw new global::System.NotSupportedException(); }
        global::EnvDTE.vsSaveStatus global::EnvDTE.Document.Save(global::System.String @FileName) { throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.Document.Object(global::System.String @ModelKind) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.Document.PrintOut() { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.Document.ClearBookmarks() { throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Document.MarkText(global::System.String @Pattern, global::System.Int32 @Flags) { throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Document.ReplaceText(global::System.String @FindText, global::System.String @ReplaceText, global::System.Int32 @Flags) { throw new global::System.NotSupportedException(); }
    }

    /// <summary>The window of a file open in the stand-in editor: activating it makes its view the active one.</summary>
    public sealed class HostDteWindow : EnvDTE.Window
    {
        /// <summary>
        /// The HostDte that Activate goes through, so the window and OpenFile share one path for
        /// changing the active view.
        /// </summary>
        private readonly HostDte dte;
        private readonly OpenDocument document;

        public HostDteWindow(HostDte dte, OpenDocument document)
        {
            this.dte = dte;
            this.document = document;
        }

        /// <summary>
        /// The value is only stored; setting it shows or hides nothing.
        /// </summary>
        public bool Visible { get; set; } = true;
        /// <summary>
        /// The caption is the open file's name; setting it throws.
        /// </summary>
        public string Caption { get => Path.GetFileName(document.FilePath); set => throw new NotSupportedException(); }

        /// <summary>
        /// Activating goes through HostDte.Activate, so the active view and the selection listeners
        /// change exactly as when the file is opened.
        /// </summary>
        public void Activate() => dte.Activate(document);
        /// <summary>
        /// Focusing is the same as activating, since the editor has no separate focus.
        /// </summary>
        public void SetFocus() => Activate();

        /// <summary>
        /// Window.Close is among these, so a file's view is closed through its project item's
        /// Close, which also updates OpenDocuments and the active view.
        /// </summary>
        global::EnvDTE.Windows global::EnvDTE.Window.Collection { get => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::EnvDTE.Window.Left { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::EnvDTE.Window.Top { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::EnvDTE.Window.Width { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.Int32 global::EnvDTE.Window.Height { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.vsWindowState global::EnvDTE.Window.WindowState { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.vsWindowType global::EnvDTE.Window.Type { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.LinkedWindows global::EnvDTE.Window.LinkedWindows { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Window global::EnvDTE.Window.LinkedWindowFrame { get => throw new global::System.NotSupportedException(); }
        global::System.IntPtr global::EnvDTE.Window.HWnd { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.Window.Kind { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.Window.ObjectKind { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.Window.Object { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.Window.get_DocumentData(global::System.String @bstrWhichData) { throw new global::System.NotSupportedException(); }
        global::EnvDTE.ProjectItem global::EnvDTE.Window.ProjectItem { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Project global::EnvDTE.Window.Project { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.Window.DTE { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Document global::EnvDTE.Window.Document { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE.Window.Selection { get => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Window.Linkable { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Window.IsFloating { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::System.Boolean global::EnvDTE.Window.AutoHides { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ContextAttributes global::EnvDTE.Window.ContextAttributes { get => throw new global::System.NotSupportedException(); }
        void global::EnvDTE.Window.SetKind(global::EnvDTE.vsWindowType @eKind) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.Window.Detach() { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.Window.Attach(global::System.IntPtr @lWindowHandle) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.Window.Close(global::EnvDTE.vsSaveChanges @SaveChanges) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.Window.SetSelectionContainer(ref global::System.Object[] @Objects) { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.Window.SetTabPicture(global::System.Object @Picture) { throw new global::System.NotSupportedException(); }
    }
}
