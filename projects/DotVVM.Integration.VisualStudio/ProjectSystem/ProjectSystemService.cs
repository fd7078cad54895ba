/*
 * Serves project and solution queries and edits for the extension through three sources: the info
 * source for project, item, document and solution lookups, the DTE automation object for
 * documents, windows and the active project, and a lazily fetched IVsSolution for hierarchy work.
 * Lookups mostly pass straight to the info source, sometimes chained, such as active document to
 * its project to its project references. Edits (adding files, folders or a project type GUID)
 * change disk or the hierarchy, then save the project. The last case also unloads and reloads it.
 */
using DotVVM.Integration.VisualStudio.Common.Helpers;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem.Exceptions;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using Microsoft.VisualStudio.Threading;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{

    [Export(typeof(IProjectSystemService))]
    public class ProjectSystemService : IProjectSystemService
    {
        /// <summary>
        /// Gives the DTE automation object asynchronously. It is used to close documents, open
        /// windows and find the active document's containing project.
        /// </summary>
        private readonly IRawDTEProvider rawDTEProvider;
        private readonly ProjectSystemInfoFactory infoFactory;
        /// <summary>
        /// Answers lookups of project items, projects, the active document and the solution.
        /// </summary>
        private readonly IProjectSystemInfoSource projectSystemInfoSource;

        /// <summary>
        /// The solution service is fetched on the first GetValueAsync and then shared. Passing the
        /// JoinableTaskFactory lets a caller on the UI thread join the fetching task instead of
        /// blocking on it.
        /// </summary>
        public AsyncLazy<IVsSolution> SolutionService { get; }

        public event EventHandler<BuildProjectConfigDoneEventArgs> BuildProjectConfigDone;

        [ImportingConstructor]
        public ProjectSystemService(IProjectSystemInfoSource projectSystemInfoSource, IRawDTEProvider rawDTEProvider, ProjectSystemInfoFactory infoFactory)
        {
            this.projectSystemInfoSource = projectSystemInfoSource;
            this.rawDTEProvider = rawDTEProvider;
            this.infoFactory = infoFactory;

            this.SolutionService = new AsyncLazy<IVsSolution>(
                async () => (IVsSolution)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsSolution)),
                ThreadHelper.JoinableTaskFactory);
        }

        #region IProjectSystemService
        /// <summary>
        /// Awaits each DotVVM item's relative path in turn. Items that are not physical files yield
        /// null and are left out.
        /// </summary>
        public async Task<string[]> GetAllDotvvmFileRelativePaths()
        {
            var allItems = GetAllDotvvmProjectItems();
            var relativePaths = new List<string>();
            foreach (var item in allItems)
            {
                var relativePath = await GetProjectItemRelativePath(item);
                if (relativePath != null)
                {
                    relativePaths.Add(relativePath);
                }
            }
            return relativePaths.ToArray();
        }

        /// <summary>
        /// A path that is not a known project item returns quietly. A known item is looked up again
        /// through DTE, because the info source gives only data and not the automation item. It is
        /// closed without saving, so unsaved edits are lost.
        /// </summary>
        public async Task EnsureDocumentClosedAsync(string fileFullPath)
        {
            var projectItem = this.projectSystemInfoSource.GetProjectItemByFullPath(fileFullPath);
            if (projectItem == null)
            {
                return;
            }
            var solution = (await this.rawDTEProvider.DteService.GetValueAsync()).Solution;
            var item = solution.FindProjectItem(projectItem?.FullPath);
            if (item != null && item.IsOpen["{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}"])
            {
                item.Document.Close(vsSaveChanges.vsSaveChangesNo);
            }
        }

        /// <summary>
        /// When no view kind is given, the GUID below is used. The opened window is made visible,
        /// activated and focused, in that order.
        /// </summary>
        public async Task ChangeActiveWindowToAsync(string filePath, string viewKind = null)
        {
            var dte = await rawDTEProvider.DteService.GetValueAsync();
            viewKind = viewKind ?? "{7651A703-06E5-11D1-8EBD-00A0C90F26EA}";

            var window = dte.OpenFile(viewKind, filePath);
            window.Visible = true;
            window.Activate();
            window.SetFocus();
        }

        /// <summary>
        /// Filters every item from the info source on IsDotvvmFile. The relative-path and full-path
        /// listings both build on this.
        /// </summary>
        public ProjectItemInfo[] GetAllDotvvmProjectItems()
        {
            return this.projectSystemInfoSource.GetAllProjectItems().Where(s => s.IsDotvvmFile).ToArray();
        }

        /// <summary>
        /// With no active document this returns ProjectInfo.Empty rather than null.
        /// GetCurrentProjectAndReferencedProjects checks for that with IsEmpty.
        /// </summary>
        public async Task<ProjectInfo> GetCurrentProject()
        {
            var activeDocument = this.projectSystemInfoSource.GetActiveDocument();
            if (activeDocument == null)
            {
                return ProjectInfo.Empty;
            }
            return await this.projectSystemInfoSource.GetProjectByGuidId(activeDocument.Value.ProjectItem.ParentProjectId);
        }

        /// <summary>
        /// Reads the ExtObject property of the hierarchy root to get the DTE Project. The `as` cast
        /// gives null if that object is not a Project. An unknown GUID throws
        /// InvalidOperationException from GetProjectHierarchyById.
        /// </summary>
        internal async Task<Project> GetProjectByGuidAsync(Guid projectGuidId)
        {
            var solution = await SolutionService.GetValueAsync();

            var projHierarchy = GetProjectHierarchyById(projectGuidId, solution);
            projHierarchy.GetProperty((uint)Microsoft.VisualStudio.VSConstants.VSITEMID.Root, (int)Microsoft.VisualStudio.Shell.Interop.__VSHPROPID.VSHPROPID_ExtObject, out object project);

            return project as Project;
        }

        public async Task<ProjectInfo?> GetProjectInfoByUniqueName(string projectUniqueName)
        {
            return await projectSystemInfoSource.GetProjectByUniqueName(projectUniqueName);
        }

        public async Task<ReferenceInfo[]> GetAllProjectReferences(ProjectInfo projectInfo)
        {
            var sourceProject = await projectSystemInfoSource.GetProjectByGuidId(projectInfo.Id);
            // A project whose references are not available yields an empty array instead of null.
            return sourceProject.References.Value ?? Array.Empty<ReferenceInfo>();
        }

        public DocumentInfo? GetActiveDocument()
        {
            return this.projectSystemInfoSource.GetActiveDocument();
        }

        /// <summary>
        /// Returns null when the path is not a project item, and otherwise the project that owns
        /// that item.
        /// </summary>
        public async Task<ProjectInfo?> GetProjectByContainedFilePathAsync(string containedFilePath)
        {
            var projectItem = this.projectSystemInfoSource.GetProjectItemByFullPath(containedFilePath);
            if (projectItem == null)
            {
                return null;
            }
            var projectInfo = await this.projectSystemInfoSource.GetProjectByGuidId(projectItem.Value.ParentProjectId);
            return projectInfo;
        }

        /// <summary>
        /// Keys the current project and its project references by Id, then keeps items of those
        /// projects whose path ends in ".resx" in any case, so "Strings.RESX" matches. With no
        /// active document the set is empty and so is the result.
        /// </summary>
        public async Task<ProjectItemInfo[]> GetAllCurentProjectResxFilesAsync()
        {
            var currentProjects = await GetCurrentProjectAndReferencedProjects();
            var projects = currentProjects.ToDictionary(p => p.Id);
            return this.projectSystemInfoSource
                .GetAllProjectItems()
                .Where(i =>
                    projects.ContainsKey(i.ParentProjectId) &&
                    i.FullPath.EndsWith(".resx", StringComparison.OrdinalIgnoreCase)
                )
                .ToArray();
        }

        /// <summary>
        /// The target project is the one containing DTE's active document, and fileFullPath is used
        /// exactly as given.
        /// </summary>
        public async Task<ProjectItemInfo> AddFileToCurrentProjectAsync(string fileFullPath)
        {
            var dte = await rawDTEProvider.DteService.GetValueAsync();
            var project = dte.ActiveDocument.ProjectItem.ContainingProject;
            return await AddFileToProjectCoreAsync(fileFullPath, project);
        }

        /// <summary>
        /// fileName goes to the core method as the file's full path. It is checked for existence,
        /// its directory is created, and it is added by that path.
        /// </summary>
        public async Task<ProjectItemInfo> AddFileToProjectAsync(Guid projectGuidId, string fileName, string? content = null, bool overwrite = false)
        {
            var project = await GetProjectByGuidAsync(projectGuidId);

            return await AddFileToProjectCoreAsync(fileName, project, content, overwrite);
        }

        /// <summary>
        /// Names are matched against the project's top-level item names, ordinal and
        /// case-sensitive. For example, with folderNames "Views" and "Models" and a top-level
        /// "Views" item, "Views" is only reported in ExistingProjectItems. "Models" is created on
        /// disk and added as a new folder, or, if its directory already exists, added from that
        /// directory and reported in ExistingFolderOnDisk. The project is saved once after the
        /// loop.
        /// </summary>
        public async Task<AddFolderResult> AddFoldersToProjectAsync(Guid projectGuidId, params string[] folderNames)
        {
            var solution = await SolutionService.GetValueAsync();
            solution.GetProjectOfGuid(ref projectGuidId, out IVsHierarchy hierarchy);
            hierarchy.GetProperty((uint)Microsoft.VisualStudio.VSConstants.VSITEMID.Root, (int)Microsoft.VisualStudio.Shell.Interop.__VSHPROPID.VSHPROPID_ExtObject, out object project);
            var vsProject = project as Project;
            var firstLevelItems = vsProject.ProjectItems.ToEnumerable().Select(i => i.Name).Distinct().ToHashSet(StringComparer.Ordinal);

            var result = new AddFolderResult();
            result.ExistingProjectItems = folderNames.Where(fn => firstLevelItems.Contains(fn)).ToList();
            foreach (var folderName in folderNames.Where(f => !firstLevelItems.Contains(f)))
            {
                // Folder paths are resolved against the directory that holds the project file.
                var fullPath = Path.Combine(Path.GetDirectoryName(vsProject.FullName), folderName);
                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);
                    vsProject.ProjectItems.AddFolder(folderName, "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}");
                }
                else
                {
                    result.ExistingFolderOnDisk.Add(fullPath);
                    vsProject.ProjectItems.AddFromDirectory(fullPath);
                }
            }

            vsProject.Save();
            return result;
        }

        /// <summary>
        /// Prepends the DotVVM type GUID to the project's aggregate type list. For example,
        /// "{A};{B}" becomes "{94EE71E2-…};{A};{B}". The project is then saved, unloaded and
        /// reloaded, so it is opened again with the new type list.
        /// </summary>
        public async Task AddDotvvmProjectTypeGuidToProjectFileAsync(Guid projectGuidId)
        {
            Guid dotvvmProjectTypeGuid = Guid.Parse("{94EE71E2-EE2A-480B-8704-AF46D2E58D94}");
            var solution = await this.SolutionService.GetValueAsync();
            var hierarchy = GetProjectHierarchyById(projectGuidId, solution);
            var aggregatableProject = (IVsAggregatableProject)hierarchy;
            aggregatableProject.GetAggregateProjectTypeGuids(out string typeGuids);
            aggregatableProject.SetAggregateProjectTypeGuids($"{{{dotvvmProjectTypeGuid}}};{typeGuids}");

            // The project is saved before unloading so that the reload reads the changed type list
            // from the file.
            solution.SaveSolutionElement(32u, hierarchy, 0);

            solution.GetGuidOfProject(hierarchy, out Guid projectGuid);

            var solution4 = (IVsSolution4)solution;
            solution4.UnloadProject(ref projectGuid, 0);
            solution4.ReloadProject(ref projectGuid);
        }

        /// <summary>
        /// Turns a project GUID into its hierarchy. It throws InvalidOperationException instead of
        /// returning null, so callers can use the result directly.
        /// </summary>
        private IVsHierarchy GetProjectHierarchyById(Guid projectGuidId, IVsSolution solution)
        {
            solution.GetProjectOfGuid(ref projectGuidId, out IVsHierarchy projectHierarchy);
            if (projectHierarchy == null)
                throw new InvalidOperationException($"Solution does not contain project with ID {projectGuidId}");

            return projectHierarchy;
        }

        /// <summary>
        /// Without overwrite, an existing file throws FileAlreadyExistsException before anything is
        /// written. The directory chain is created, and then the file: empty when content is null,
        /// otherwise filled with the text. After that the file is added to the project and the
        /// project is saved.
        /// </summary>
        private async Task<ProjectItemInfo> AddFileToProjectCoreAsync(string fileFullPath, Project project, string? content = null, bool overwrite = false)
        {
            if (!overwrite && File.Exists(fileFullPath))
            {
                throw new FileAlreadyExistsException(fileFullPath);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(fileFullPath));


            if (content == null)
            {
                // Disposing the stream at once releases the file handle before the project adds
                // the file.
                File.Create(fileFullPath).Dispose();
            }
            else
            {
                using (StreamWriter sw = File.CreateText(fileFullPath))
                    await sw.WriteAsync(content);
            }

            project.ProjectItems.AddFromFile(fileFullPath);
            project.Save();

            // The project tells its hierarchy's listeners of the new item as it adds it, so the info source knows it
            // now: its info is returned (callers read its namespace).
            return this.projectSystemInfoSource.GetProjectItemByFullPath(fileFullPath).Value;
        }


        /// <summary>
        /// Only physical files get a path. The item path is cut relative to the project file's
        /// directory, in canonical form, with a case-insensitive prefix check and leading
        /// separators trimmed. For example, if the directory reads C:\Web, then
        /// C:\Web\Views\Home.dothtml gives "Views/Home.dothtml". A path outside that directory
        /// stays whole. Backslashes always become forward slashes.
        /// </summary>
        private async Task<string?> GetProjectItemRelativePath(ProjectItemInfo item)
        {
            if (!item.IsPhysicalFile)
                return null;

            var path = item.FullPath;
            var project = await this.projectSystemInfoSource.GetProjectByGuidId(item.ParentProjectId);
            var projectPath = new FileInfo(project.FileName ?? "").Directory.FullName;
            projectPath = PathHelper.PathToCanonicalRepresentation(projectPath);
            var relativePath = path.StartsWith(projectPath, StringComparison.CurrentCultureIgnoreCase)
                ? path.Substring(projectPath.Length).TrimStart('\\', '/')
                : path;

            return relativePath.Replace('\\', '/');
        }

        /// <summary>
        /// Returns an empty array when there is no current project. Otherwise it collects the
        /// project and, recursively, its project references. Distinct drops a project reached
        /// through more than one reference.
        /// </summary>
        private async Task<ProjectInfo[]> GetCurrentProjectAndReferencedProjects()
        {
            var currentProject = await GetCurrentProject();
            var discoveredProjects = new List<ProjectInfo>();
            if (currentProject.IsEmpty())
            {
                return Array.Empty<ProjectInfo>();
            }
            await TraverseReferences(discoveredProjects, currentProject);
            return discoveredProjects.Distinct().ToArray();
        }

        /// <summary>
        /// Adds the project before visiting its references, so the result runs depth-first from the
        /// current project. Only references that point to projects are followed. If a referenced
        /// project cannot be found, the method returns and the rest of this project's references
        /// are not visited.
        /// </summary>
        private async Task TraverseReferences(List<ProjectInfo> discoveredProjects, ProjectInfo currentProject)
        {
            discoveredProjects.Add(currentProject);
            var referencedProjects = currentProject.References.Value!.Where(r => r.IsProject).ToArray();

            foreach (var projectReference in referencedProjects)
            { 
                var project = await GetProjectInfoByUniqueName(projectReference.ProjectUniqueName);
                if (project == null)
                {
                    return;
                }
                await TraverseReferences(discoveredProjects, project.Value);
            }
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Full paths of the same DotVVM items that GetAllDotvvmProjectItems returns.
        /// </summary>
        public string[] GetDotvvmFileFullPaths()
        {
            return GetAllDotvvmProjectItems().Select(i => i.FullPath).ToArray();
        }

        public Task<ProjectItemInfo> GetProjectItemInfoByFullPath(string projectFullPath, bool throwOnError = false)
        {
            throw new NotImplementedDotvvmFunctionException();
        }
        public Task<string?> GetCurrentSolutionDirectory()
        {
            throw new NotImplementedDotvvmFunctionException();
        }

        /// <summary>
        /// A project that is not found gives a default ProjectInfo instead of null.
        /// </summary>
        public async Task<ProjectInfo> GetProjectInfoByUniqueNameAsync(string projectUniqueName)
        {
            return (await GetProjectInfoByUniqueName(projectUniqueName)).GetValueOrDefault();
        }

        public Task<string?> TryGetFullPathAsync(ProjectInfo projectInfo)
        {
            throw new NotImplementedDotvvmFunctionException();
        }
        /// <summary>
        /// With no solution, the name is null. The result is wrapped in an already completed task.
        /// </summary>
        public Task<string?> GetCurrentSolutionFileName()
        {
            var solution = this.projectSystemInfoSource.GetSolution();
            return Task.FromResult(solution?.FullName);
        }


        /// <summary>
        /// Passes straight through to the info source, which also backs the lookups by contained
        /// path and for references.
        /// </summary>
        public Task<ProjectInfo> GetProjectInfoByGuidId(Guid projectGuidId)
        {
            return this.projectSystemInfoSource.GetProjectByGuidId(projectGuidId);
        }
        #endregion
    }
}
