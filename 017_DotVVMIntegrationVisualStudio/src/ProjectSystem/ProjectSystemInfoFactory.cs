using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export]
    public class ProjectSystemInfoFactory
    {
        public ProjectInfo CreateInfo(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            // The cast is null for projects whose automation object is not a VSProject; the first
            // ProjectInfo flag records that.
            var vsProject = project.Object as VSProject;

            // Resolved eagerly, while only the output assembly lookup from it is deferred through
            // the Lazy.
            string projectFilePath = GetProjectPath(project);

            return new ProjectInfo(
                vsProject != null,
                project.FullName,
                project.UniqueName,
                GetFullPath(project),
                new Lazy<string>(() => GetOutputAssembly(projectFilePath)),
                project.Name,
                project.FileName,
                project.Properties != null,
                GetTargetFramework(project),
                GetProjectGlobalNamespace(project)
                );
        }

        public ProjectInfo CreateInfo(IVsHierarchy project)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            // A hierarchy yields a ProjectInfo with every field empty or false; only the null
            // check has an effect.
            return new ProjectInfo(false, null, null, null, null, null, null, false, null, null);
        }

        private string GetFullPath(Project project)
        {
            // Returns null if the project exposes no Properties, like the null-tolerant lookups
            // further down.
            return project.Properties?.Item("FullPath")?.Value as string;
        }

        public DocumentInfo CreateInfo(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            return new DocumentInfo(
                document.Path,
                document.FullName
            );
        }

        public ReferenceInfo CreateInfo(Reference reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }

            return new ReferenceInfo(
                reference.Name,
                reference.Path,
                reference.Version
            );
        }

        public ProjectItemInfo CreateInfo(ProjectItem projectItem)
        {
            if (projectItem == null)
            {
                throw new ArgumentNullException(nameof(projectItem));
            }

            // Builds the full project info again for every item, including the built-file lookup.
            var projectInfo = CreateInfo(projectItem.ContainingProject);

            return new ProjectItemInfo(
                projectItem.Name,
                projectItem.get_IsOpen(EnvDTE.Constants.vsViewKindAny),
                projectInfo,
                projectItem.GetProjectItemFullPath(),
                new Lazy<string>(() => GetItemExplorerTreePath(projectItem)),
                projectItem.Kind != EnvDTE.Constants.vsProjectItemKindPhysicalFolder,
                new Lazy<string>(() => GetDefaultNamespace(projectItem)));
        }

        private string GetDefaultNamespace(ProjectItem addedItem)
        {
            string ns = addedItem.ContainingProject.Properties.Item("DefaultNamespace").Value as string;
            // Falls back to RootNamespace when DefaultNamespace is null or empty.
            if (string.IsNullOrEmpty(ns))
            {
                ns = addedItem.ContainingProject.Properties.Item("RootNamespace").Value as string;
            }
            return ns;
        }

        private string GetTargetFramework(Project project)
        {
            // Returns null when the project has no Properties or no such property.
            return (string)project.Properties?.Item("TargetFrameworkMoniker")?.Value;
        }

        private static string GetItemExplorerTreePath(ProjectItem item)
        {
            List<string> pathParts = new List<string>();
            ProjectItem tmpItem = item;
            while (tmpItem != null)
            {
                pathParts.Add(tmpItem.Name);
                try
                {
                    // Walks up through the owning collection; the cast fails when the parent is
                    // the project rather than a folder item, ending the walk.
                    tmpItem = (ProjectItem)tmpItem.Collection?.Parent;
                }
                catch
                {
                    // this may crash
                    break;
                }
            }
            // The project name becomes the root, e.g. "Web\\Views\\Home.dothtml" for an item
            // nested in folder Views of project Web.
            pathParts.Add(item.ContainingProject.Name);
            pathParts.Reverse();

            return string.Join("\\", pathParts);
        }

        private static string GetOutputAssembly(string path)
        {
            // .json -> .exe is called for .net core apps, where project file is *.json, but the assembly is *.dll
            if (path?.EndsWith(".runtimeconfig.json", StringComparison.CurrentCultureIgnoreCase) == true)
            {
                // Example: "app.runtimeconfig.json" becomes "app.exe", which the check below may
                // then turn into "app.dll".
                path = path.Substring(0, path.Length - ".runtimeconfig.json".Length) + ".exe";
            }

            // DLL -> EXE
            if (path.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase) && !File.Exists(path))
            {
                // Switches extension only when the other file exists, so a path that exists
                // nowhere is returned unchanged.
                var changedExtPath = Path.ChangeExtension(path, ".exe");
                if (File.Exists(changedExtPath))
                    path = changedExtPath;
            }
            // EXE -> DLL
            else if (path.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase) && !File.Exists(path))
            {
                var changedExtPath = Path.ChangeExtension(path, ".dll");
                if (File.Exists(changedExtPath))
                    path = changedExtPath;
            }

            return path;
        }

        private static string GetProjectPath(Project project)
        {
            // copied from NuGetSolutionManager.NuGetProjectService
            // we try to get name of the build assembly. Project.Properties.Item("OutputFileName") is not good solution
            // because there are some project types (asp.net core), whose output assembly is different, but project still produce
            // the *.exe file. We need to get list of outputs GetProjectFilePathsByType(project, "Built") and try to find
            // the outputs by name equality. If there are more files produced by the project, pick the first one.
            var projectFile = GetProjectFilePathsByType(project, ProjectFileType.BuiltFiles)?.FirstOrDefault() ?? "";
            try
            {

                // this is much better for .NET core and similar projects
                // note: ProperyItem("FullPath") returns directory with trailing backslash
                var fullPath = project.Properties.TryGetProperty("FullPath")?.Value as string;
                // TryGetProperty may return null here; the resulting exception falls into the
                // catch and keeps the built-file path.
                var outputPath = (string)project.ConfigurationManager.ActiveConfiguration.Properties.TryGetProperty("OutputPath").Value;
                if (!string.IsNullOrEmpty(outputPath) && !string.IsNullOrEmpty(fullPath))
                {
                    // Always try to get the dll the nuget tooling is using
                    // this is required because GetProjectFilePathsByType is not reliable for the projects that support multiple output types
                    // See http://nuget.codeplex.com/workitem/3393 for more informationv
                    var projectFileName = Path.Combine(fullPath, outputPath, Path.GetFileName(projectFile));
                    // only override the file name if the new name exists or old name does not exist
                    if (File.Exists(projectFileName) || !File.Exists(projectFile))
                    {
                        projectFile = projectFileName;
                    }
                }
            }
            catch
            {
                // ignore
            }
            return projectFile;
        }

        private string GetProjectGlobalNamespace(Project project)
        {
            // Null when the project lacks the property; the caller then gets null as the
            // namespace.
            var rootNamespacePropertyValue = project.Properties.TryGetProperty("DefaultNamespace");
            if (rootNamespacePropertyValue == null)
                return null;

            return rootNamespacePropertyValue.Value?.ToString();
        }

        /// <summary>
        /// Output group names as passed to OutputGroups.Item.
        /// </summary>
        private static class ProjectFileType
        {
            public static string BuiltFiles { get; } = "Built";
            public static string ContentFiles { get; } = "ContentFiles";
            public static string SourceFiles { get; } = "SourceFiles";
            public static string DebugSymbolFiles { get; } = "Symbols";
        }

        private static List<string> GetProjectFilePathsByType(Project project, string type)
        {
            // copied from NuGetSolutionManager.NuGetProjectService.GetProjectFilePathsByType
            try
            {
                OutputGroup buildOutputGroup = project.ConfigurationManager.ActiveConfiguration.OutputGroups.Item(type);
                List<string> projectPaths = new List<string>();

                // FileURLs comes back as an object array of URL strings; entries that are not
                // strings are skipped.
                foreach (object item in ((object[])buildOutputGroup.FileURLs).AsEnumerable())
                {
                    string url = item as string;
                    if (url != null)
                    {
                        Url outputGroupUrl = new Url(url);
                        // Only file URLs are kept, converted to local paths.
                        if (outputGroupUrl.IsFile)
                        {
                            projectPaths.Add(outputGroupUrl.Uri.LocalPath);
                        }
                    }
                }

                return projectPaths;
            }
            catch (Exception)
            {
                // never throw
                return null;
            }
        }
    }
}
