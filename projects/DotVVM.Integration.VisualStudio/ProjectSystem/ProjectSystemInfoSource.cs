/*
 * Keeps in-memory caches of the open Visual Studio solution, its projects and their project items,
 * and answers queries from them by project GUID, unique name or file path. The constructor
 * subscribes to solution events. When a solution loads, or is already loaded, InitializeCaches
 * enumerates the loaded project hierarchies and calls LoadProject for each one. LoadProject asks
 * the factory for project info, passing it the item maps, and attaches one hierarchy event handler
 * per project that reports item changes back to this instance. Hierarchy change events reload or
 * unload a single project, and document activation records the active document when its file is a
 * cached item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.VSShared.ProjectSystem;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    /// <summary>
    /// Exported through MEF as IProjectSystemInfoSource, so composition supplies the importing
    /// constructor's arguments.
    /// </summary>
    [Export(typeof(IProjectSystemInfoSource))]
    public class ProjectSystemInfoSource : IDisposable, IProjectSystemInfoSource
    {
        private readonly ProjectSystemInfoFactory infoFactory;

        /// <summary>
        /// Fetches SVsSolution from the global async service provider on the first await; later
        /// awaits reuse that same instance.
        /// </summary>
        public AsyncLazy<IVsSolution> SolutionService { get; }

        private readonly IThreadingService threadingService;
        private readonly IProjectSystemEventsService projectSystemEventsService;

        /// <summary>
        /// Maps project GUID to ProjectInfo
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ProjectInfo> projectByGuidIdMap = new ConcurrentDictionary<Guid, ProjectInfo>();

        /// <summary>
        /// Maps fullName(absolute file path) to ProjectItemInfo
        /// </summary>
        private readonly ConcurrentDictionary<string, ProjectItemInfo> projectItemsByFullNameMap = 
            new ConcurrentDictionary<string, ProjectItemInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps project GUID to collection of project's project items.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, List<ProjectItemInfo>> projectItemsByProjectIdMap = 
            new ConcurrentDictionary<Guid, List<ProjectItemInfo>>();

        /// <summary>
        /// Holds one hierarchy event handler per project GUID. LoadProject reuses an existing
        /// entry, and UnloadProject removes and disposes it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ProjectHierarchyEventHandler> projectsEvents = 
            new ConcurrentDictionary<Guid, ProjectHierarchyEventHandler>();

        /// <summary>
        /// Set only when an activated file exists and maps to a cached item; otherwise the previous
        /// value stays.
        /// </summary>
        private DocumentInfo? activeDocument;
        /// <summary>
        /// Null until InitializeCaches has run for a loaded solution.
        /// </summary>
        private SolutionInfo? solution;

        [ImportingConstructor]
        public ProjectSystemInfoSource(ProjectSystemInfoFactory infoFactory, IThreadingService threadingService, 
            IProjectSystemEventsService projectSystemEventsService, ISolutionEventsHandler handler)
        {
            this.infoFactory = infoFactory;
            this.threadingService = threadingService;
            this.projectSystemEventsService = projectSystemEventsService;

            // Registration uses the parameter, not the handler field; that field is assigned last
            // and is what Dispose unsubscribes through.
            RegisterAllSolutionAndProjectManipulationEvents(handler);

            SolutionService = new AsyncLazy<IVsSolution>(async () => (IVsSolution) await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsSolution)),
                ThreadHelper.JoinableTaskFactory);

            this.handler = handler;
        }

        internal void ProjectItemAdded(ProjectInfo info, IVsHierarchy vsHierarchy, uint itemidParent, uint itemidSiblingPrev, uint itemId, bool ensureVisible)
        {
            // The caller blocks until the item is recorded. The work switches to the UI thread
            // because the hierarchy is queried there, then returns to the background.
            threadingService.RunBlocking(async () =>
            {
                await threadingService.SwitchToUiThreadAsync();
                // info is passed by reference, so the factory may update it before its Id is used
                // below.
                var item = infoFactory.CreateProjectItemInfo(vsHierarchy, itemId, ref info);
                if (item != null)
                {
                    // Keyed by the item's FullPath in a case-insensitive map, so a later item with
                    // the same path replaces the earlier one.
                    projectItemsByFullNameMap.AddOrUpdate(item?.FullPath, item.Value, (a,b) => item.Value);
                    // A project's item list is created on its first added item; afterwards items
                    // are appended to that same list instance.
                    projectItemsByProjectIdMap.TryGetValue(info.Id, out var projectItems);
                    if (projectItems == null)
                    {
                        projectItems = new List<ProjectItemInfo>();
                        projectItems.Add(item.Value);
                        projectItemsByProjectIdMap.TryAdd(info.Id, projectItems);
                    }
                    else
                    {
                        projectItems.Add(item.Value);
                    }
                }

                await threadingService.SwitchToBackgroundAsync();
            });
        }

        /// <summary>
        /// Any item change reloads the whole project through LoadProject on the calling thread;
        /// itemid is not used.
        /// </summary>
        internal void ProjectItemsChanged(ProjectInfo info, IVsHierarchy vsHierarchy, uint itemid)
        {
            this.LoadProject(vsHierarchy);
        }

        private async Task Handler_OnSolutionLoaded(IVsSolution solution)
        {
            await this.InitializeCaches(solution);
        }

        private Task Handler_OnProjectHierarchyChanged(IVsHierarchy real, IVsHierarchy temp, HierarchyEventType type)
        {
            // Relies on the declared order of HierarchyEventType: every value below Unload
            // reloads the project, and Unload and everything after it unloads it.
            // Reordering or inserting enum members changes which branch runs.
            if (type < HierarchyEventType.Unload)
                LoadProject(real);
            else
                UnloadProject(real);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing unless the project GUID can be read. Otherwise it removes the project's
        /// items from both item maps, removes its info, and disposes its event handler so it stops
        /// sending callbacks.
        /// </summary>
        private void UnloadProject(IVsHierarchy real)
        {
            if (real.GetGuidProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out var id) == VSConstants.S_OK)
            {
                // Removing entries while enumerating is allowed because ConcurrentDictionary
                // enumeration tolerates concurrent changes.
                projectItemsByFullNameMap.Where(s => s.Value.ParentProjectId == id).ForEach(s => projectItemsByFullNameMap.TryRemove(s.Key, out _));
                projectItemsByProjectIdMap.TryRemove(id, out _);
                projectByGuidIdMap.TryRemove(id, out _);
                projectsEvents.TryRemove(id, out var handler);
                handler?.Dispose();
            }   
        }

        private void RegisterAllSolutionAndProjectManipulationEvents(ISolutionEventsHandler handler)
        {
            handler.OnSolutionLoaded += Handler_OnSolutionLoaded;
            handler.OnProjectHierarchyChanged += Handler_OnProjectHierarchyChanged;
            handler.OnDocumentActivated += Handler_OnDocumentActivated;

            // If the solution was open before this instance existed, the loaded event has already
            // fired. The caches are therefore built here as fire-and-forget work.
            if (handler.IsSolutionAlreadyLoaded())
            {
                threadingService.RunNonBlocking(async () =>
                {
                    var vsSolution = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsSolution)) as IVsSolution;
                    await this.Handler_OnSolutionLoaded(vsSolution);
                });
            }
        }

        /// <summary>
        /// The path is expanded by FileInfo and then canonicalized. DocumentInfo keeps both the
        /// canonical form and the full name.
        /// </summary>
        private Task Handler_OnDocumentActivated(string path)
        {
            FileInfo f = new FileInfo(path);
           

            if (f.Exists)
            {
                var originalPath = PathHelper.PathToCanonicalRepresentation(f.FullName);


                var item = this.GetProjectItemByFullPath(originalPath);
                if (item != null)
                {
                    activeDocument = new DocumentInfo(originalPath, f.FullName, item.Value);
                }

            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Resolves the hierarchy by unique name, then reads its project GUID. Returns default when
        /// no hierarchy is found or when the GUID is not cached.
        /// </summary>
        public async Task<ProjectInfo> GetProjectByUniqueName(string uniqueName)
        {
            var handler = await SolutionService.GetValueAsync();
            handler.GetProjectOfUniqueName(uniqueName, out var hierarchy);
            if (hierarchy == null)
                return default;
            hierarchy.GetGuidProperty((uint) VSConstants.VSITEMID.Root,
                (int) __VSHPROPID.VSHPROPID_ProjectIDGuid, out var id);
            projectByGuidIdMap.TryGetValue(id, out var info);
            return info;
        }

        /// <summary>
        /// Canonicalizes the path before lookup, so callers may pass any spelling of it; returns
        /// null on a miss.
        /// </summary>
        public ProjectItemInfo? GetProjectItemByFullPath(string fullFilePath)
        {
            var path = PathHelper.PathToCanonicalRepresentation(fullFilePath);
            if (!projectItemsByFullNameMap.TryGetValue(path, out var projectName))
                return null;
            return projectName;
        }

        /// <summary>
        /// Yields from the live dictionary, so items added or removed during enumeration may or may
        /// not appear.
        /// </summary>
        public IEnumerable<ProjectItemInfo> GetAllProjectItems()
        {
            foreach (var item in projectItemsByFullNameMap)
                yield return item.Value;
        }

        public DocumentInfo? GetActiveDocument()
        {
            return activeDocument;
        }

        public SolutionInfo? GetSolution()
        {
            return solution;
        }

        /// <summary>
        /// Falls back to the lazy solution service when called without a solution.
        /// </summary>
        private async Task InitializeCaches(IVsSolution solution = null)
        {
            if (solution == null)
                solution = await SolutionService.GetValueAsync();

            this.solution = infoFactory.CreateSolutionInfo(solution);

            // Only projects loaded in the solution are enumerated.
            solution.GetProjectEnum((uint) __VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, Guid.Empty, out var enumHierarchies);
            var hierarchyList = new List<IVsHierarchy>();
            var rgelt = new IVsHierarchy[1];
            // Fetches one hierarchy at a time into a one-element buffer. The loop stops when Next
            // fails or returns zero items.
            while (enumHierarchies.Next(1, rgelt, out var fetched) == VSConstants.S_OK && fetched > 0)
            {
                hierarchyList.AddRange(rgelt);
            }

            // Null entries are dropped before loading.
            hierarchyList = hierarchyList.Where(s => s != null).ToList();
            foreach (var project in hierarchyList)
            {
                // Each project loads on the UI thread, with a switch back to the background
                // between projects.
                await threadingService.SwitchToUiThreadAsync();
                this.LoadProject(project);

                await threadingService.SwitchToBackgroundAsync();
            }
        }

        /// <summary>
        /// When the factory returns null, no cache or handler changes. Otherwise the project info
        /// is stored or overwritten under its GUID.
        /// </summary>
        private void LoadProject(IVsHierarchy project)
        {
            var info = infoFactory.CreateOrUpdateProjectInfo(project, projectItemsByFullNameMap, projectItemsByProjectIdMap);
            if (info != null)
            {
                projectByGuidIdMap.AddOrUpdate(info.Value.Id, info.Value, (s, a) => info.Value);

                // A new handler is created only for a GUID not seen before. Advising with this
                // instance routes the project's item callbacks here.
                if (!projectsEvents.TryGetValue(info.Value.Id, out var projectsEvent))
                {
                    projectsEvent = new ProjectHierarchyEventHandler(project, info.Value);
                    projectsEvent.AdviseEvents(this);
                }

                // Writes back either the reused handler or the newly created one.
                projectsEvents.AddOrUpdate(info.Value.Id, projectsEvent, (key, old) => projectsEvent);
            }
        }

        /// <summary>
        /// Detaches from the solution-loaded and hierarchy-changed events through the handler
        /// stored by the constructor.
        /// </summary>
        public void Dispose()
        {
            this.handler.OnSolutionLoaded -= Handler_OnSolutionLoaded;
            this.handler.OnProjectHierarchyChanged -= Handler_OnProjectHierarchyChanged;
        }

        /// <summary>
        /// Unlike GetProjectByUniqueName, an unknown GUID throws instead of returning default; a
        /// hit is wrapped in a completed task.
        /// </summary>
        public Task<ProjectInfo> GetProjectByGuidId(Guid projectGuidId)
        {
            if (!this.projectByGuidIdMap.TryGetValue(projectGuidId, out var info))
                throw new ArgumentOutOfRangeException($"Could not find project with GUID Id {projectGuidId}");
            return Task.FromResult(info);
        }

        /// <summary>
        /// Kept so that Dispose can unsubscribe from the same events source the constructor
        /// registered with.
        /// </summary>
        private readonly ISolutionEventsHandler handler;
    }
}
