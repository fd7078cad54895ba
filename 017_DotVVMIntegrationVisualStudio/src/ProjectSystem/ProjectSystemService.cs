/*
 * Answers questions about the open Visual Studio solution, its projects, project items and active
 * document, and creates files and folders in projects, all through the DTE automation model and
 * IVsSolution. Both services are fetched lazily through AsyncLazy on the JoinableTaskFactory, so
 * the first await triggers the lookup and later awaits share its result. DotVVM markup files
 * (.dothtml, .dotcontrol, .dotmaster) are found by walking every project item recursively. The
 * result is cached in allDotvvmProjectItems, and per-path item lookups are cached as tasks in a
 * concurrent dictionary. OnProjectItemChnaged drops these caches. Write operations touch the disk
 * first, then register the result with the project and save it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.DotvvmWizard;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using EnvDTE;
using EnvDTE80;
using VSLangProj;
using IServiceProvider = System.IServiceProvider;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using DotVVM.Integration.VisualStudio.ProjectSystem.Exceptions;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IProjectSystemService))]
    [Export(typeof(IRawDTEProvider))]
    [Export(typeof(IDteInfoProvider))]
    [Export(typeof(IProjectSystemEventsService))]
    [Name("Default Project System Service")]
    public partial class ProjectSystemService : IProjectSystemService, IRawDTEProvider, IProjectSystemEventsService, IDteInfoProvider
    {
        /// <summary>
        /// Turns raw DTE projects, items, references and documents into the info objects that most
        /// public members return.
        /// </summary>
        private readonly ProjectSystemInfoFactory infoFactory;
        /// <summary>
        /// Holds one task per full path, so concurrent requests for the same path await a single
        /// lookup. Keys are the path strings exactly as passed. A lookup that completed with null
        /// stays cached until OnProjectItemChnaged clears the dictionary. The throwOnError flag of
        /// whichever call creates an entry decides the stored outcome, so a later call with a
        /// different flag gets the same completed or faulted task.
        /// </summary>
        private readonly ConcurrentDictionary<string, Task<ProjectItemInfo>> projectItemInfosByFullPath = new ConcurrentDictionary<string, Task<ProjectItemInfo>>();

        /// <summary>
        /// Null means "not computed". GetAllDotvvmProjectItemsAsync fills it on demand, and
        /// OnProjectItemChnaged resets it when a DotVVM file changes.
        /// </summary>
        private List<ProjectItemInfo> allDotvvmProjectItems;

        private BuildEvents DTEBuildEvents { get; set; }
        private ProjectItemsEvents DTEProjetItemsEvents { get; set; }

        /// <summary>
        /// Resolves to null when the SDTE service cannot be obtained as DTE2. Because its factory
        /// also calls RegisterDteEvents, the first await of this property is what performs that
        /// registration.
        /// </summary>
        public AsyncLazy<DTE2> DteService { get; private set; }
        public AsyncLazy<IVsSolution> SolutionService { get; private set; }

        /// <summary>
        /// Raised from DTEBuildEventsOn_OnBuildProjConfigDone with each build callback argument
        /// copied into the event args.
        /// </summary>
        public event EventHandler<BuildProjectConfigDoneEventArgs> BuildProjectConfigDone;

        [ImportingConstructor]
        public ProjectSystemService(ProjectSystemInfoFactory infoFactory)
        {
            this.infoFactory = infoFactory;
            // Both lazies run their factories through ThreadHelper's JoinableTaskFactory, which
            // lets callers on the main thread await them without blocking it.
            DteService = new AsyncLazy<DTE2>(InitializeDteAsync, ThreadHelper.JoinableTaskFactory);
            SolutionService = new AsyncLazy<IVsSolution>(InitializeSolutionAsync, ThreadHelper.JoinableTaskFactory);
        }

        private async Task<DTE2> InitializeDteAsync()
        {
            using var profiler = Profiler.Track(nameof(InitializeDteAsync));
            // The as-cast turns both a missing service and one that is not a DTE2 into null, which
            // is returned without registering events.
            var dte = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SDTE)) as DTE2;
            if (dte == null)
                return null;
            // AsyncLazy runs this factory once, so events are registered a single time per service
            // instance.
            RegisterDteEvents(dte);
            return dte;
        }

        private async Task<IVsSolution> InitializeSolutionAsync()
        {
            using var profiler = Profiler.Track(nameof(InitializeSolutionAsync));
            // A missing service or one that is not an IVsSolution yields null, and callers of
            // SolutionService receive that null.
            var solService = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsSolution)) as IVsSolution;
            if (solService == null)
                return null;

            return solService;
        }

        private void DTEBuildEventsOn_OnBuildProjConfigDone(string project, string projectConfig, string platform, string solutionConfig, bool success)
        {
            using var profiler = Profiler.Track(nameof(DTEBuildEventsOn_OnBuildProjConfigDone));
            // With no subscribers the null-conditional call does nothing.
            BuildProjectConfigDone?.Invoke(this, new BuildProjectConfigDoneEventArgs()
            {
                Platform = platform,
                ProjectConfig = projectConfig,
                ProjectName = project,
                SolutionConfig = solutionConfig,
                Success = success
            });
        }

        /// <summary>
        /// The DotVVM list is dropped only when the changed item is a DotVVM file. The per-path
        /// cache is cleared for every change, since any rename or removal can make a cached path
        /// lookup stale.
        /// </summary>
        private void OnProjectItemChnaged(ProjectItem projectItem)
        {
            using var profiler = Profiler.Track(nameof(OnProjectItemChnaged));
            if (IsDotvvmDocument(projectItem))
                allDotvvmProjectItems = null;
            projectItemInfosByFullPath.Clear();
        }

        //Misc
        public async Task<IReadOnlyList<string>> GetDotvvmFileFullPathsAsync()
        {
            // Materialized into a list so callers get a fixed snapshot of the cached items' paths.
            var items = await GetAllDotvvmProjectItemsAsync();
            return items.Select(i => i.FullPath).ToList();
        }

        public async Task<IEnumerable<string>> GetAllDotvvmFileRelativePathsAsync()
        {
            using var profiler = Profiler.Track(nameof(GetAllDotvvmFileRelativePathsAsync));
            var result = await GetAllDotvvmProjectItemsAsync();
            // The projection is lazy, so relative paths are computed when the caller enumerates.
            // Items that are not physical files contribute null entries.
            return result.Select(GetProjectItemRelativePath);
        }

        public async Task EnsureDocumentClosedAsync(string fileFullPath)
        {
            using var profiler = Profiler.Track(nameof(EnsureDocumentClosedAsync));
            // Throws when the path is not part of the solution. IsOpen with vsViewKindAny is true
            // if the item is open in any view.
            var projItem = await GetProjectItemByFullPathAsync(fileFullPath, throwOnError: true);
            if (projItem.IsOpen[EnvDTE.Constants.vsViewKindAny])
            {
                // Unsaved edits in the open document are discarded.
                projItem.Document.Close(vsSaveChanges.vsSaveChangesNo);
            }
        }

        public async Task ChangeActiveWindowToAsync(string filePath, string viewKind = null)
        {
            using var profiler = Profiler.Track(nameof(ChangeActiveWindowToAsync));
            var dte = await DteService.GetValueAsync();
            // Without an explicit view kind the file is opened in the text view.
            viewKind = viewKind ?? EnvDTE.Constants.vsViewKindTextView;
            // OpenFile returns the window for the file. It is then made visible, activated and
            // focused so it ends up in front with keyboard input.
            var window = dte.OpenFile(viewKind, filePath);
            window.Visible = true;
            window.Activate();
            window.SetFocus();
        }

        //Get project item infos
        public async Task<IEnumerable<ProjectItemInfo>> GetAllDotvvmProjectItemsAsync()
        {
            using var profiler = Profiler.Track(nameof(GetAllDotvvmProjectItemsAsync));
            // The first call walks the whole solution. Later calls return the same list until
            // OnProjectItemChnaged resets the field.
            if (allDotvvmProjectItems == null)
            {
                allDotvvmProjectItems = (from i in await GetAllDotvvmProjectItemsCoreAsync()
                                         select infoFactory.CreateInfo(i)).ToList();
            }

            return allDotvvmProjectItems;
        }

        public async Task<IEnumerable<ProjectItemInfo>> GetAllProjectItemsAsync(string projectUniqueName)
        {
            using var profiler = Profiler.Track(nameof(GetAllProjectItemsAsync));
            // An unknown unique name, or a project without items, gives an empty sequence instead
            // of null.
            var projectItems = (await GetProjectByUniqueNameAsync(projectUniqueName))?.ProjectItems;
            if (projectItems == null)
                return Enumerable.Empty<ProjectItemInfo>();
            // Covers only the project's first-level items, not nested ones. Infos are created
            // lazily as the result is enumerated.
            return from a in projectItems.OfType<ProjectItem>() select infoFactory.CreateInfo(a);
        }

        //Get project infos
        public async Task<ProjectInfo> GetSelectedProjectInfoAsync()
        {
            using var profiler = Profiler.Track(nameof(GetSelectedProjectInfoAsync));

            var service = await DteService.GetValueAsync();
            // DTE collections are 1-based, so Item(1) is the first selected item. If that item is
            // not a project, null is passed to CreateInfo.
            var project = service.SelectedItems.Item(1)?.Project;
            return infoFactory.CreateInfo(project);
        }

        public async Task<ProjectInfo> GetCurrentProjectAsync()
        {
            using var profiler = Profiler.Track(nameof(GetCurrentProjectAsync));
            var service = await DteService.GetValueAsync();
            // Requires an active document that belongs to a project; otherwise the property chain
            // throws.
            var project = service.ActiveDocument.ProjectItem.ContainingProject;

            return infoFactory.CreateInfo(project);
        }

        public async Task<ProjectInfo> GetProjectInfoByUniqueNameAsync(string projectUniqueName)
        {
            var sln = await SolutionService.GetValueAsync();
            // The unique name is resolved to a hierarchy first. An unknown name leaves it null and
            // the method returns null.
            sln.GetProjectOfUniqueName(projectUniqueName, out IVsHierarchy hierarchy);
            if (hierarchy == null)
                return null;
            // The root node's ExtObject property is the DTE automation object of the project.
            hierarchy.GetProperty(
                    (uint)VSConstants.VSITEMID.Root,
                    (int)__VSHPROPID.VSHPROPID_ExtObject,
                    out object obj);

            // Apply hands the project to CreateInfo. Any object that is not a DTE Project gives
            // null.
            return (obj as EnvDTE.Project)?.Apply(infoFactory.CreateInfo);
        }
        /// <summary>
        /// Converts each loaded project hierarchy into its DTE Project and skips hierarchies
        /// without one.
        /// </summary>
        private static IEnumerable<Project> GetProjects(IVsSolution solution)
        {
            foreach (var h in GetProjectsInSolution(solution))
            {
                var p = GetDTEProject(h);
                if (p != null)
                    yield return p;
            }
        }
        private static IEnumerable<IVsHierarchy> GetProjectsInSolution(IVsSolution solution)
        {
            // EPF_LOADEDINSOLUTION limits the enumeration to projects that are currently loaded.
            return GetProjectsInSolution(solution, __VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION);
        }
        private static IEnumerable<IVsHierarchy> GetProjectsInSolution(IVsSolution solution, __VSENUMPROJFLAGS flags)
        {
            if (solution == null)
                yield break;

            // Passed by ref as the signature requires. The flags used here do not request type
            // matching, so this value does not filter anything.
            var guid = Guid.Empty;
            solution.GetProjectEnum((uint)flags, ref guid, out IEnumHierarchies enumHierarchies);
            if (enumHierarchies == null)
                yield break;

            var hierarchy = new IVsHierarchy[1];
            // Fetches one hierarchy per call and stops when Next no longer returns S_OK or fetches
            // nothing.
            while (enumHierarchies.Next(1, hierarchy, out uint fetched) == VSConstants.S_OK && fetched == 1)
                if (hierarchy.Length > 0 && hierarchy[0] != null)
                    yield return hierarchy[0];
        }
        private static Project GetDTEProject(IVsHierarchy hierarchy)
        {
            // Unlike GetProjectsInSolution, which quietly yields nothing for a null solution, a
            // null hierarchy here is a caller error.
            if (hierarchy == null)
                throw new ArgumentNullException(nameof(hierarchy));

            hierarchy.GetProperty(
                    (uint)VSConstants.VSITEMID.Root,
                    (int)__VSHPROPID.VSHPROPID_ExtObject,
                    out object obj);
            return obj as Project;
        }

        public async Task<ProjectInfo> GetProjectInfoByNameAsync(string projectName, bool throwOnError = false)
        {
            // Matches only entries of Solution.Projects, so projects nested in solution folders
            // are not found. SingleOrDefault throws when two entries share the name.
            var project = await GetProjectByNameAsync(projectName);
            if (project == null && throwOnError)
                throw new Exception($"The project with the name '{projectName}' was not found!");
            // When the project is missing and throwOnError is false, null is passed to CreateInfo.
            return infoFactory.CreateInfo(project);
        }

        public async Task<ProjectItemInfo> GetProjectItemInfoByFullPathAsync(string projectItemFullPath, bool throwOnError = false)
        {
            return await Profiler.TrackAsync(
                async () => await projectItemInfosByFullPath.GetOrAdd(projectItemFullPath, fp => CreateProjectInfoAsync(fp, throwOnError)),
                nameof(GetProjectItemInfoByFullPathAsync));
        }

        private async Task<ProjectItemInfo> CreateProjectInfoAsync(string projectItemFullPath, bool throwOnError = false)
        {
            var projectItem = await GetProjectItemByFullPathAsync(projectItemFullPath, throwOnError);
            // Returns null for a missing item when the caller did not ask for an exception.
            return projectItem != null ?
                infoFactory.CreateInfo(projectItem) : null;
        }

        public async Task<IEnumerable<ProjectInfo>> GetAllCurrentProjectInfosAsync()
        {
            var service = await DteService.GetValueAsync();
            // Enumerates top-level solution entries. The projection is lazy, so infos are created
            // when the result is enumerated.
            return from Project p in service.Solution.Projects.ToEnumerable()
                   select infoFactory.CreateInfo(p);
        }

        public async Task<IEnumerable<ReferenceInfo>> GetAllProjectReferencesAsync(ProjectInfo projectInfo)
        {
            using var profiler = Profiler.Track(nameof(GetAllProjectReferencesAsync), "OLD API");
            // Only projects whose automation object is a VSProject expose references. Other
            // projects, and unknown ones, give an empty sequence.
            if ((await GetProjectAsync(projectInfo))?.Object is VSLangProj.VSProject project)
            {
                return project.References.ToEnumerable().Select(infoFactory.CreateInfo).ToList();
            }

            return Enumerable.Empty<ReferenceInfo>();
        }

        public async Task<string> TryGetFullPathAsync(ProjectInfo projectInfo)
        {
            // A null anywhere along the chain, or a non-string value, yields null.
            return (await GetProjectAsync(projectInfo))?.Properties?.TryGetProperty("FullPath")?.Value as string;
        }

        public async Task<DocumentInfo> GetActiveDocumentAsync()
        {
            var dte = await DteService.GetValueAsync();
            return infoFactory.CreateInfo(dte.ActiveDocument);
        }

        public async Task<string> GetCurrentSolutionFileNameAsync()
        {
            var dte = await DteService.GetValueAsync();
            return dte.Solution.FileName;
        }

        public async Task<string> GetCurrentSolutionDirectoryAsync()
        {
            // Derives the directory from the .sln path reported by DTE.
            return Path.GetDirectoryName(await GetCurrentSolutionFileNameAsync());
        }

        public async Task<ProjectInfo> GetProjectByContainedFilePathAsync(string containedFilePath)
        {
            var projectItemInfo = await GetProjectItemInfoByFullPathAsync(containedFilePath);
            // Goes through the cached per-path lookup without throwing, so a path outside the
            // solution gives null.
            return projectItemInfo?.ParentProject;
        }

        public async Task<IEnumerable<ProjectItemInfo>> GetAllCurentProjectResxFilesAsync()
        {
            // Starts from the active document's project and adds every project it references,
            // directly or transitively.
            var projects = await GetCurrentProjectAndReferencedProjectsAsync();
            // Flattens every item, including folders and nested items, of each collected project.
            var projectItems = projects.SelectMany(p => p.ProjectItems.ToEnumerable().SelectMany(GetSelfAndChildProjectItems));
            var pItems = from item in projectItems select new { item, fullName = GetProjectItemFullPath(item) };

            // Items whose full path cannot be read are dropped. The extension test ignores case,
            // so "Strings.RESX" matches.
            return
                from a in pItems
                where a.fullName != null && a.fullName.EndsWith(".resx", StringComparison.OrdinalIgnoreCase)
                select infoFactory.CreateInfo(a.item);
        }

        public async Task<ProjectItemInfo> AddFileToCurrentProjectAsync(string fileFullPath)
        {
            var service = await DteService.GetValueAsync();
            // Requires an active document inside a project.
            ProjectItem item = service.ActiveDocument.ProjectItem;
            Project activeProject = item.ContainingProject;
            return await AddFileToProjectCoreAsync(fileFullPath, activeProject);
        }

        public async Task<ProjectItemInfo> AddFileToProjectAsync(string projectUniqueName, string fileName, string content = null, bool overwrite = false)
        {
            Project project = await GetProjectByUniqueNameAsync(projectUniqueName);
            return await AddFileToProjectCoreAsync(fileName, project, content, overwrite);
        }

        public async Task<AddFolderResult> AddFoldersToProjectAsync(string projectUniqueName, params string[] folderNames)
        {
            Project project = await GetProjectByUniqueNameAsync(projectUniqueName);
            // Names are compared exactly against first-level items only. For example, with
            // folderNames "Views" and "Scripts" where "Views" already exists, "Views" is reported
            // as existing and only "Scripts" is processed.
            var firstLevelItems = project.ProjectItems.ToEnumerable().Select(i => i.Name).Distinct().ToHashSet();
            var result = new AddFolderResult();

            result.ExistingProjectItems = folderNames.Where(fn => firstLevelItems.Contains(fn)).ToList();
            foreach (var f in folderNames.Where(f => !firstLevelItems.Contains(f)))
            {
                // New folders are placed next to the project file.
                var path = Path.Combine(Path.GetDirectoryName(project.FullName), f);
                // A folder missing on disk is created and added as an empty physical folder. One
                // that already exists on disk is recorded and included through AddFromDirectory,
                // which brings its contents into the project.
                if (Directory.Exists(path) == false)
                {
                    Directory.CreateDirectory(path);
                    project.ProjectItems.AddFolder(f, EnvDTE.Constants.vsProjectItemKindPhysicalFolder);
                }
                else
                {
                    result.ExistingFolderOnDisk.Add(path);
                    project.ProjectItems.AddFromDirectory(path);
                }
            }
            // The project is saved once, after all folders are handled.
            project.Save();
            return result;
        }

        public async Task AddDotvvmProjectTypeGuidToProjectFileAsync(string projectUniqueName)
        {
            var dotvvmProjectTypeGuid = new Guid("94EE71E2-EE2A-480B-8704-AF46D2E58D94");

            var service = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsSolution)) as IVsSolution;
            if (service == null)
                throw new InvalidOperationException("GetServiceAsync");

            service.GetProjectOfUniqueName(projectUniqueName, out IVsHierarchy hierarchy);
            if (hierarchy == null)
                throw new InvalidOperationException("GetProjectOfUniqueName");

            // The cast throws when the project hierarchy does not support aggregation.
            var aggregatableProject = (IVsAggregatableProject)hierarchy;

            // get the list of GUIDs from the project
            aggregatableProject.GetAggregateProjectTypeGuids(out string projectFactoryGuids);

            // stick the new GUID on the front, so it's the first project capability
            aggregatableProject.SetAggregateProjectTypeGuids($"{{{dotvvmProjectTypeGuid}}};{projectFactoryGuids}");

            // save the project (changes the GUID to make it active)
            service.SaveSolutionElement(32u, hierarchy, 0);

            // force the project to reload
            service.GetGuidOfProject(hierarchy, out Guid pguidProjectID);

            // Both calls key on the project identity GUID fetched above. Unloading as if by the
            // user and then reloading makes Visual Studio open the project again from the file
            // just saved, now with the prepended type GUID.
            var solution4 = (IVsSolution4)service;
            solution4.UnloadProject(ref pguidProjectID, (uint)_VSProjectUnloadStatus.UNLOADSTATUS_UnloadedByUser);
            solution4.ReloadProject(ref pguidProjectID);
        }


        //Private helpers
        private async Task<ProjectItemInfo> AddFileToProjectCoreAsync(string fileFullPath, Project project, string content = null, bool overwrite = false)
        {
            // Without overwrite, an existing file causes FileAlreadyExistsException before
            // anything on disk is touched.
            if (!overwrite && File.Exists(fileFullPath))
                throw new FileAlreadyExistsException(fileFullPath);

            // Creates any missing parent folders. It does nothing when they already exist.
            Directory.CreateDirectory(Path.GetDirectoryName(fileFullPath));

            if (content == null)
            {
                // Creates an empty file and releases its handle right away, before the project
                // system opens it.
                File.Create(fileFullPath).Dispose();
                //no save is necessary, project can be saved now
            }
            else
            {
                // File.CreateText truncates an existing file, so with overwrite the old content is
                // replaced.
                using (var sw = File.CreateText(fileFullPath))
                    await sw.WriteAsync(content);
            }

            // Registers the file that now exists on disk, then saves the project so the new entry
            // is persisted.
            var projItem = project.ProjectItems.AddFromFile(fileFullPath);

            project.Save();
            return infoFactory.CreateInfo(projItem);
        }

        private async Task<ProjectItem> GetProjectItemByFullPathAsync(string projectFullPath, bool throwOnError = false)
        {
            var service = await DteService.GetValueAsync();
            // FindProjectItem searches every project in the solution for the given path.
            var projectItem = service.Solution.FindProjectItem(projectFullPath);
            if (projectItem == null && throwOnError)
                throw new Exception($"The project item on the path '{projectFullPath}' was not found!");
            return projectItem;
        }

        private async Task<IEnumerable<ProjectItem>> GetAllDotvvmProjectItemsCoreAsync()
        {
            // Materialized so the DotVVM filter and path reads run once per rebuild of the cache.
            return (from item in await GetAllProjectItemsAsync()
                    where IsDotvvmDocument(item)
                    select item).ToList();
        }

        private string GetProjectItemRelativePath(ProjectItemInfo item)
        {
            using var profiler = Profiler.Track(nameof(GetProjectItemRelativePath));
            // Virtual items have no file path, so they have no relative path.
            if (!item.IsPhysicalFile)
                return null;

            var fullName = item.FullPath;
            // Paths are made relative to the directory of the project file.
            var dirName = new FileInfo(item.ParentProject.FileName).Directory.FullName;

            // The prefix check ignores case. Paths outside the project directory stay absolute.
            // For example, with project C:\src\App\App.csproj and item
            // C:\src\App\Views\Default.dothtml, the prefix C:\src\App is removed, leading
            // separators are trimmed, and the result becomes Views/Default.dothtml.
            var result = fullName.StartsWith(dirName, StringComparison.CurrentCultureIgnoreCase) ? fullName.Substring(dirName.Length).TrimStart('\\', '/') : fullName;
            return result.Replace('\\', '/');
        }

        private string GetProjectPath(Project project)
        {
            return project.Properties?.TryGetProperty("FullPath")?.Value as string;
        }

        private async Task<IEnumerable<ProjectItem>> GetAllProjectItemsAsync()
        {
            using var profiler = Profiler.Track(nameof(GetAllProjectItemsAsync));
            var service = await DteService.GetValueAsync();
            // Projects whose ProjectItems is null are skipped instead of failing the whole walk.
            var projectItems = (from s in service.Solution.Projects.OfType<Project>()
                                where s.ProjectItems != null
                                from p in s.ProjectItems.OfType<ProjectItem>()
                                select p).ToList();
            // Expands each first-level item into itself and all its descendants.
            return projectItems.SelectMany(GetSelfAndChildProjectItems).ToList();
        }

        private IEnumerable<ProjectItem> GetSelfAndChildProjectItems(ProjectItem projectItem)
        {
            // Yields in pre-order: the item comes before any of its children.
            yield return projectItem;
            // The dynamic container lets the same code read ProjectItems from a ProjectItem or
            // from a Project. Sub-project items without their own ProjectItems are entered through
            // their SubProject.
            dynamic itemsContainer = projectItem;
            if (projectItem.Kind == EnvDTE.Constants.vsProjectItemKindSubProject && projectItem.ProjectItems == null)
                itemsContainer = projectItem.SubProject;
            if (itemsContainer == null || itemsContainer.ProjectItems == null)
                yield break;
            // DTE item collections are 1-based, and Count is read again on each pass.
            for (int i = 1; i <= itemsContainer.ProjectItems.Count; i++)
            {
                ProjectItem child = null;
                // A child that fails to resolve is logged and skipped, so one broken item does not
                // stop the walk.
                try
                {
                    child = itemsContainer.ProjectItems.Item(i);
                }
                catch (Exception e)
                {
                    LogService.LogError(new Exception("Cannot evaluate items in the project!", e));
                }
                if (child != null)
                {
                    // Physical files are yielded directly. Folders, sub-projects and other kinds
                    // recurse, and each recursion yields the child itself first.
                    if (child.Kind != EnvDTE.Constants.vsProjectItemKindPhysicalFile)
                        foreach (var ch in GetSelfAndChildProjectItems(child))
                            yield return ch;
                    else
                        yield return child;
                }
            }
        }
        private async Task<Project> GetProjectByNameAsync(string projectName)
        {
            using var profiler = Profiler.Track(nameof(GetProjectByNameAsync));
            var service = await DteService.GetValueAsync();
            // SingleOrDefault throws when two top-level entries share the name.
            return service.Solution.Projects.OfType<Project>().SingleOrDefault(p => p.Name == projectName);
        }
        internal async Task<Project> GetProjectByUniqueNameAsync(string uniqName)
        {
            using var profiler = Profiler.Track(nameof(GetProjectByUniqueNameAsync));
            var service = await DteService.GetValueAsync();
            // Null is rejected with an exception, but any failure during the walk below gives null
            // instead.
            if (uniqName == null)
                throw new ArgumentNullException(nameof(uniqName));
            try
            {
                // Breadth-first search over solution entries. Solution folders are Project
                // objects, so their sub-projects are enqueued and searched when dequeued, which
                // reaches any nesting depth.
                var q = new Queue<Project>(service.Solution.Projects.ToEnumerable());
                while (q.Count > 0)
                {
                    var project = q.Dequeue();
                    if (project.UniqueName == uniqName)
                        return project;
                    // Only SubProject values of each project's direct items are followed.
                    foreach (var p in project.ProjectItems.ToEnumerable().Select(p => p.SubProject).Where(p => p != null))
                    {
                        q.Enqueue(p);
                        // A match is returned as soon as it is enqueued, without waiting for its
                        // dequeue.
                        if (p.UniqueName == uniqName)
                            return p;
                    }
                }
                return null;
            }
            catch { return null; }
        }

        private async Task<Project> GetProjectAsync(ProjectInfo pi)
        {
            return await GetProjectByUniqueNameAsync(pi.UniqueName);
        }

        private bool IsDotvvmDocument(EnvDTE.ProjectItem item)
        {
            using var profiler = Profiler.Track(nameof(IsDotvvmDocument));
            // Items whose path cannot be read count as non-DotVVM.
            var path = GetProjectItemFullPath(item);
            if (path == null)
                return false;

            // Only the file extension decides; the folder and the project type play no part.
            return path.EndsWith(".dothtml", StringComparison.InvariantCultureIgnoreCase) ||
                   path.EndsWith(".dotcontrol", StringComparison.CurrentCultureIgnoreCase) ||
                   path.EndsWith(".dotmaster", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Any exception while reading properties gives null, so callers treat such items as having
        /// no path.
        /// </summary>
        private static string GetProjectItemFullPath(ProjectItem item)
        {
            using var profiler = Profiler.Track(nameof(GetProjectItemFullPath));
            try
            {
                if (item == null)
                    return null;
                return item.Properties?.TryGetProperty("FullPath")?.Value as string;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Searches only the first-level items of the parent project by name and throws when none
        /// matches.
        /// </summary>
        private async Task<ProjectItem> FindProjectItemAsync(ProjectItemInfo projectItemInfo)
        {
            using var profiler = Profiler.Track(nameof(FindProjectItemAsync));
            var parentProjectInfo = projectItemInfo.ParentProject;
            var project = (await GetProjectAsync(parentProjectInfo));
            foreach (ProjectItem p in project.ProjectItems)
            {
                if (p.Name == projectItemInfo.Name)
                    return p;
            }
            throw new Exception("could not find ProjectItem, should not happen");
        }
        //Private helpers2
        private async Task<Project[]> GetCurrentProjectAndReferencedProjectsAsync()
        {
            using var profiler = Profiler.Track(nameof(GetCurrentProjectAndReferencedProjectsAsync));
            var service = await DteService.GetValueAsync();
            var p = new List<Project>();
            // Requires an active document inside a project, which becomes the first entry of the
            // list.
            TraverseReferences(p, service.ActiveDocument.ProjectItem.ContainingProject);
            return p.ToArray();
        }

        /// <summary>
        /// Depth-first walk in which each project is added before its references. The Contains
        /// check stops revisits, so cyclic or shared references are handled once.
        /// </summary>
        private static void TraverseReferences(List<Project> projects, Project p)
        {
            using var profiler = Profiler.Track(nameof(TraverseReferences));
            projects.Add(p);
            var vs = p.Object as VSProject;
            foreach (Reference reference in vs.References)
            {
                // References that are not to projects have a null SourceProject and are skipped.
                if (reference.SourceProject != null && !projects.Contains(reference.SourceProject))
                    TraverseReferences(projects, reference.SourceProject);
            }
            // ReSharper disable once RedundantJumpStatement
            return;
        }

        /// <summary>
        /// Copies each property name and value. A duplicate name or any COM failure while reading
        /// gives null rather than a partial dictionary.
        /// </summary>
        private static IDictionary<string, object> ToStringDictionary(EnvDTE.Properties uglyComProperties)
        {
            try
            {
                var result = new Dictionary<string, object>();
                foreach (EnvDTE.Property p in uglyComProperties)
                {
                    result.Add(p.Name, p.Value);
                }
                return result;
            }
            catch
            {
                return null;
            }
        }

        public async Task AddCSharpFileToCurrectProjectAsync(string name)
        {
            var dte = await DteService.GetValueAsync();
            var project = dte.ActiveDocument.ProjectItem.ContainingProject;
            // The cast to Solution2 gives access to GetProjectItemTemplate, which resolves the
            // path of the class template for C# projects.
            var sln = (Solution2)dte.Solution;
            string templatePath = sln.GetProjectItemTemplate("Class.zip", "csproj");
            // The new item is created from that template under the given name in the active
            // document's project.
            project.ProjectItems.AddFromTemplate(templatePath, name);
        }


        public bool FileExists(string path) => File.Exists(path);

        public async Task<DteInfo> GetDteInfoAsync()
        {
            var dte = await DteService.GetValueAsync();
            // LocaleID is numeric and is passed on as its string form.
            return new DteInfo(dte.Version, dte.LocaleID.ToString(), dte.Edition);
        }

        /// <summary>
        /// A rename goes through the same invalidation as any other change. The new name is not
        /// used because the whole path cache is cleared.
        /// </summary>
        private void OnProjectItemRenamed(ProjectItem item, string name)
        {
            OnProjectItemChnaged(item);
        }
    }
}
