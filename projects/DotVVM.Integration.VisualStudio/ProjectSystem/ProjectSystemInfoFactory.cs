/*
 * Builds solution, project and project-item snapshots from the Visual Studio hierarchy and DTE
 * automation objects. CreateOrUpdateProjectInfo reads the root node's properties, works out the
 * output assembly path (build properties first, then DTE configuration), then walks the item tree
 * recursively to collect DotVVM, .cs and .resx items. The two concurrent maps passed in by the
 * caller are shared state: one holds a project's items keyed by project id, the other holds all
 * items keyed by full path. Each refresh of a project replaces that project's entries in both
 * maps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;
using __VSHPROPID = Microsoft.VisualStudio.Shell.Interop.__VSHPROPID;
// ReSharper disable SuspiciousTypeConversion.Global

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export]
    public class ProjectSystemInfoFactory
    {
        private readonly SVsServiceProvider serviceProvider;

        [ImportingConstructor]
        public ProjectSystemInfoFactory(SVsServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// If the property is missing, the out value stays null and SolutionInfo gets a null file
        /// name.
        /// </summary>
        public SolutionInfo CreateSolutionInfo(IVsSolution solution)
        {
            solution.GetProperty((int)__VSPROPID.VSPROPID_SolutionFileName, out var solutionFileNameObj);
            return new SolutionInfo(solutionFileNameObj?.ToString());
        }


        /// <summary>
        /// Returns null for a null hierarchy, for a root that is not a DTE Project, or when no
        /// target framework moniker is reported. In those cases both maps are left untouched.
        /// </summary>
        public ProjectInfo? CreateOrUpdateProjectInfo(IVsHierarchy vsHierarchy, ConcurrentDictionary<string, ProjectItemInfo> projectItemsByFullNameMap,
            ConcurrentDictionary<Guid, List<ProjectItemInfo>> projectItemsByProjectIdMap)
        {
            if (vsHierarchy is null) return null;

            const uint VSITEMID_ROOT = VSConstants.VSITEMID_ROOT;

            vsHierarchy.GetProperty(VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out var projectObj);
            if (projectObj is not Project project) return null;

            vsHierarchy.GetGuidProperty(VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out var projectGuid);

            vsHierarchy.GetProperty(VSITEMID_ROOT, (int)__VSHPROPID4.VSHPROPID_TargetFrameworkMoniker,
                out var targetFramework);

            if (targetFramework is null) return null;

            vsHierarchy.GetProperty(VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectDir, out var projectDir);
            vsHierarchy.GetProperty(VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_DefaultNamespace, out var defaultNamespace);

            string? outputAssemblyPath = null;
            // Build property storage is tried first. If any of the four properties is missing, the
            // helper returns null, and the DTE-based path below is used instead.
            if (vsHierarchy is IVsBuildPropertyStorage buildPropertyStorage)
            {
                buildPropertyStorage.GetPropertyValue("OutputPath", null, (uint) _PersistStorageType.PST_USER_FILE, out var outputPath);
                buildPropertyStorage.GetPropertyValue("IntermediateOutputPath", null, (uint) _PersistStorageType.PST_USER_FILE, out var intermediateOutputPath);
                buildPropertyStorage.GetPropertyValue("AssemblyName", null, (uint) _PersistStorageType.PST_USER_FILE, out var assemblyFileName);
                buildPropertyStorage.GetPropertyValue("OutputType", null, (uint) _PersistStorageType.PST_USER_FILE, out var outputType);
                outputAssemblyPath = GetProjectOuputAssemblyPathForNewCsproj(projectDir?.ToString(), outputPath, assemblyFileName, outputType);
            }
            if (string.IsNullOrEmpty(outputAssemblyPath))
            {
                outputAssemblyPath = GetProjectOutputAssemblyPathForOldCsproj(project);
            }

            var vsproject = project.Object as VSProject;
            // References are read from the DTE only when first requested. A project that is not a
            // VSProject, or has no reference list, yields an empty array.
            var references = new Lazy<ReferenceInfo[]>(() => vsproject?.References?.ToEnumerable()
                    .Select(r => new ReferenceInfo(r.Name, r.Path, r.Version, r.SourceProject?.UniqueName))
                    .ToArray()
                ?? Array.Empty<ReferenceInfo>());

            vsHierarchy.GetProperty(VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_FirstChild, out var firstChildObj);
            // Unboxing gives null when the hierarchy reports no child. An id below 1 is treated
            // the same way as null.
            int? firstChildItem = (int?)firstChildObj;
            var projectInfo = new ProjectInfo(
                id: projectGuid,
                isVsProject: vsproject != null,
                fullName: project.FullName,
                uniqueName: project.UniqueName,
                projectDirectory: projectDir?.ToString(),
                outputAssembly: outputAssemblyPath,
                name: project.Name,
                fileName: project.FileName,
                hasProperties: project.Properties != null,
                targetFramework: targetFramework.ToString(),
                globalNamespace: defaultNamespace?.ToString(),
                references: new Lazy<ReferenceInfo[]>(() => references.Value)
            );

            // A project with no children returns here before the maps are touched, so any items
            // recorded for it earlier stay in both maps.
            if (firstChildItem == null || firstChildItem < 1)
                return projectInfo;

            var allProjectItems = new List<ProjectItemInfo>();
            RegisterHierarchyProjectItems(vsHierarchy, (uint)firstChildItem, project.UniqueName, ref projectInfo, allProjectItems);

            // The old list is read before it is replaced, because its paths are needed to clean up
            // the by-path map.
            projectItemsByProjectIdMap.TryGetValue(projectInfo.Id, out var projectItemsOld);

            projectItemsByProjectIdMap.AddOrUpdate(projectInfo.Id, allProjectItems, (_, _) => allProjectItems);

            // Old paths are removed first and new ones added after. A file that is still in the
            // project therefore ends up mapped to its fresh ProjectItemInfo, while files that are
            // gone lose their entry.
            projectItemsOld?.ForEach(s => projectItemsByFullNameMap.TryRemove(s.FullPath, out _));
            allProjectItems.ForEach(s => projectItemsByFullNameMap.AddOrUpdate(s.FullPath, s, (k, o) => s));

            return projectInfo;
        }

        /// <summary>
        /// Walks one sibling chain and recurses into each node's children before considering the
        /// node itself, so nested items are added ahead of their parent folder. Everything found is
        /// appended to the list passed in.
        /// </summary>
        private void RegisterHierarchyProjectItems(IVsHierarchy vsHierarchy, uint itemId, string parentProjectUniquename, ref ProjectInfo parentProject, List<ProjectItemInfo> projectItemsByProjectIdMap)
        {
            // This constant is the property id used to read the non-member flag of each item.
            const int NonMemberItemPropertyId = -2081;

            object nextSibingObj = itemId;
            do
            {
                // A null or -1 sibling id ends the walk for this level.
                if (nextSibingObj is null or -1) return;

                itemId = Convert.ToUInt32(nextSibingObj);

                // If the non-member flag cannot be read, the rest of this level is abandoned,
                // including any siblings not yet visited.
                if (vsHierarchy.GetProperty(itemId, NonMemberItemPropertyId, out var isNonMemberItem) != VSConstants.S_OK) return;

                if (vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_FirstChild, out var firstChildObj) == VSConstants.S_OK &&
                    firstChildObj is not null and not -1)
                    RegisterHierarchyProjectItems(vsHierarchy, (uint)(int)firstChildObj, parentProjectUniquename, ref parentProject, projectItemsByProjectIdMap);

                var captionProperty = vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_Caption, out var captionObj);
                // An item is kept when it is not flagged as non-member. Flagged items are kept
                // only when their caption ends in .resx.
                if (isNonMemberItem is not true ||
                    captionProperty == VSConstants.S_OK && ((string)captionObj).EndsWith(".resx"))
                {
                    var projectItem = CreateProjectItemInfo(vsHierarchy, itemId, ref parentProject);
                    if (projectItem is not null) projectItemsByProjectIdMap.Add(projectItem.Value);
                }

            } while (vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_NextSibling, out nextSibingObj) == VSConstants.S_OK);
        }

        /// <summary>
        /// Returns null unless the canonical path is a DotVVM document or ends in .cs or .resx.
        /// isPhysicalFile records whether that path exists on disk at this moment.
        /// </summary>
        public ProjectItemInfo? CreateProjectItemInfo(IVsHierarchy vsHierarchy, uint itemId, ref ProjectInfo parentProject)
        {
            var canonicalName = GetNormalizedCanonicalName(vsHierarchy, itemId);
            if (canonicalName is null || (!DotvvmFileHelper.IsDotvvmDocument(canonicalName?.ToString()) && !canonicalName.EndsWith(".cs") && !canonicalName.EndsWith(".resx")))
                return null;

            vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_Name, out var itemName);
            vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_DefaultNamespace, out var defaultNamespace);
            var itemExists = System.IO.File.Exists(canonicalName);

            // The Solution Explorer path is read through the item's automation object, only when asked for.
            var explorerTreePath = new Lazy<string>(() => vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_ExtObject, out var extObject) == VSConstants.S_OK && extObject is ProjectItem dteItem ? GetItemExplorerTreePath(dteItem) : canonicalName);
            return new ProjectItemInfo(itemId, itemName?.ToString(), canonicalName?.ToString(), explorerTreePath, isPhysicalFile: itemExists, defaultNamespace: defaultNamespace?.ToString(), parentProjectInfo: parentProject);
        }

        /// <summary>
        /// For a null hierarchy or the solution node, the solution directory is returned when the
        /// solution service answers. Otherwise the document moniker from IVsProject is tried first,
        /// and the hierarchy's canonical name is the fallback. Either result is passed through
        /// PathHelper.
        /// </summary>
        public string GetNormalizedCanonicalName(IVsHierarchy vsHierarchy, uint itemId)
        {
            if (vsHierarchy is null || Microsoft.Internal.VisualStudio.PlatformUI.HierarchyUtilities.IsSolutionNode(vsHierarchy, itemId))
            {
                var solutionService = (IVsSolution)serviceProvider.GetService(typeof(SVsSolution));
                if (solutionService != null && ErrorHandler.Succeeded(solutionService.GetSolutionInfo(out var solutionDir, out var soluefilePath, out var uOptions)))
                {
                    return PathHelper.PathToCanonicalRepresentation(solutionDir);
                }
            }

            var hr = VSConstants.E_FAIL;
            var canonicalName = string.Empty;
            if (vsHierarchy is IVsProject vsProject)
            {
                hr = vsProject.GetMkDocument(itemId, out canonicalName);
            }

            if (hr != VSConstants.S_OK)
            {
                hr = vsHierarchy.GetCanonicalName(itemId, out canonicalName);
            }

            return PathHelper.PathToCanonicalRepresentation(canonicalName);
        }

        /// <summary>
        /// Any missing property gives null. An output type containing "Library", in any case, gives
        /// .dll; anything else gives .exe. Example: dir C:\p, bin\Debug\, name App, Library gives
        /// C:\p\bin\Debug\App.dll.
        /// </summary>
        private string GetProjectOuputAssemblyPathForNewCsproj(string projectDir, string outputPath, string assemblyFileName, string outputType)
        {
            if (projectDir == null || outputPath == null || assemblyFileName == null || outputType == null) return null;

            var extension = ".exe";
            if (outputType.IndexOf("Library", StringComparison.OrdinalIgnoreCase) > -1)
                extension = ".dll";

            // Path.Combine drops projectDir when outputPath is rooted, so an absolute OutputPath
            // is used as it stands.
            return System.IO.Path.Combine(projectDir, outputPath, assemblyFileName + extension);
        }

        /// <summary>
        /// Climbs Collection.Parent while the parent is a ProjectItem, then prepends the project
        /// name. For example, file Default.dothtml in folder Views of project Web gives
        /// Web\Views\Default.dothtml. A failure while climbing keeps the part gathered so far, and
        /// any other failure gives an empty string.
        /// </summary>
        private static string GetItemExplorerTreePath(ProjectItem item)
        {
            try
            {
                var strings = new List<string>();
                var currItem = item;
                while (currItem != null)
                {
                    strings.Add(currItem.Name);
                    try
                    {
                        currItem = currItem.Collection?.Parent as ProjectItem;
                    }
                    catch
                    {
                        break;
                    }
                }

                strings.Add(item.ContainingProject.Name);
                strings.Reverse();

                return string.Join("\\", strings);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Turns a .runtimeconfig.json path into the matching .exe. If the .dll or .exe file is
        /// missing but its counterpart exists, the counterpart is used. For example,
        /// App.runtimeconfig.json becomes App.exe, and that becomes App.dll when only App.dll
        /// exists.
        /// </summary>
        private static string GetOutputAssembly(string path)
        {
            if (path?.EndsWith(".runtimeconfig.json", StringComparison.CurrentCultureIgnoreCase) == true)
            {
                path = path.Substring(0, path.Length - ".runtimeconfig.json".Length) + ".exe";
            }

            // newly built project has a different file name than the one built with old UI project system
            if (path.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase) && !System.IO.File.Exists(path))
            {
                var exePath = System.IO.Path.ChangeExtension(path, ".exe");
                if (System.IO.File.Exists(exePath))
                {
                    path = exePath;
                }
            }
            else if (path.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase) && !System.IO.File.Exists(path))
            {
                var dllPath = System.IO.Path.ChangeExtension(path, ".dll");
                if (System.IO.File.Exists(dllPath))
                {
                    path = dllPath;
                }
            }

            return path;
        }

        /// <summary>
        /// Starts from the first file in the "Built" output group, or an empty string. The file
        /// name is then moved under FullPath plus the active configuration's OutputPath when that
        /// file exists or the built-file path does not. For example, FullPath C:\p\, OutputPath
        /// bin\Debug\ and built file C:\p\obj\Debug\App.dll give C:\p\bin\Debug\App.dll. Exceptions
        /// keep the built-file result.
        /// </summary>
        private static string GetProjectOutputAssemblyPathForOldCsproj(Project project)
        {
            var assemblyPath = GetProjectFilePathsByType(project, ProjectFileType.BuiltFiles)
                ?.FirstOrDefault() ?? "";

            try
            {
                string projectDirectory = project.Properties?.TryGetProperty("FullPath")?.Value as string;
                var outputPath = project.ConfigurationManager?.ActiveConfiguration?.Properties?.TryGetProperty("OutputPath")?.Value as string;

                if (!string.IsNullOrEmpty(outputPath) && !string.IsNullOrEmpty(projectDirectory))
                {
                    var fullPath = System.IO.Path.Combine(projectDirectory, outputPath,
                        System.IO.Path.GetFileName(assemblyPath));

                    if (System.IO.File.Exists(fullPath) || !System.IO.File.Exists(assemblyPath))
                    {
                        assemblyPath = fullPath;
                    }
                }
            }
            catch
            {
            }

            return assemblyPath;
        }

        /// <summary>
        /// Returns null when the group has no FileURLs array or when any call throws. Otherwise
        /// only string entries that are file URLs are kept, converted to local paths.
        /// </summary>
        private static List<string> GetProjectFilePathsByType(Project project, string type)
        {
            try
            {
                var outputs = project.ConfigurationManager?.ActiveConfiguration?.OutputGroups?.Item(type);
                var results = new List<string>();

                if (outputs?.FileURLs is not object[] outputUrls)
                    return null;

                foreach (var obj in outputUrls.AsEnumerable() )
                {
                    if (obj is string f)
                    {
                        var url = new Url(f);
                        if (url.IsFile)
                            results.Add(url.Uri.LocalPath);
                    }
                }

                return results;
            }
            catch (Exception)
            {
                // E_FAIL when not yet defined configuration
                return null;
            }
        }

        /// <summary>
        /// Output group names passed to OutputGroups.Item.
        /// </summary>
        private static class ProjectFileType
        {
            public static string BuiltFiles { get; } = "Built";
            public static string ContentFiles { get; } = "ContentFiles";
            public static string SourceFiles { get; } = "SourceFiles";
            public static string DebugSymbolFiles { get; } = "Symbols";
        }
    }
}
