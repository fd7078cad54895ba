/*
 * Turns Visual Studio automation objects (EnvDTE projects, documents and project items, and
 * VSLangProj references) into the extension's own info records for markup analysis. Project
 * properties are mostly read with null-conditional access, so a missing value yields null rather
 * than an exception. Values that cost more, such as the output assembly path, the item's tree path
 * and its default namespace, are wrapped in Lazy and are only computed when first read. The output
 * assembly is found in two stages: GetProjectPath picks a candidate from the active configuration
 * when CreateInfo runs, and GetOutputAssembly later fixes its extension against what exists on
 * disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.IO;
using System.Linq;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Shell;
using VSLangProj;
using ProjectInfo = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.ProjectInfo;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    /// <summary>
    /// Exported through MEF so other components can import a shared factory.
    /// </summary>
    [Export]
    public class ProjectSystemInfoFactory
    {
        public ProjectInfo CreateInfo(EnvDTE.Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            // Null when the project's automation object is not a VSLangProj project; the
            // constructor receives only the resulting boolean.
            var vsProject = project.Object as VSProject;
            // Computed eagerly so the Lazy below captures only a string, not the project; the
            // on-disk extension check waits until the value is first read.
            var projectPath = GetProjectPath(project);

            return new ProjectInfo(
                vsProject != null,
                project.FullName,
                project.UniqueName,
                GetFullPath(project),
                new Lazy<string>(() => GetOutputAssembly(projectPath)),
                project.Name,
                project.FileName,
                project.Properties != null,
                GetTargetFramework(project),
                GetProjectGlobalNamespace(project)
                );
        }

        private string GetFullPath(EnvDTE.Project project)
        {
            // Returns null when the project has no Properties, a case reported as a flag in
            // CreateInfo.
            return project.Properties?.Item("FullPath")?.Value as string;
        }

        public DocumentInfo CreateInfo(EnvDTE.Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            return new DocumentInfo(document.Path, document.FullName);
        }

        public ReferenceInfo CreateInfo(Reference reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }

            return new ReferenceInfo(reference.Name, reference.Path, reference.Version);
        }

        public ProjectItemInfo CreateInfo(EnvDTE.ProjectItem projectItem)
        {
            if (projectItem == null)
            {
                throw new ArgumentNullException(nameof(projectItem));
            }

            // Every item gets a full project info for its containing project, so the project's
            // properties are read again for each item.
            var containingProject = CreateInfo(projectItem.ContainingProject);

            // The item counts as a file unless its Kind is a physical folder; the tree path and
            // namespace are resolved only on first access.
            return new ProjectItemInfo(
                projectItem.Name,
                projectItem.get_IsOpen(EnvDTE.Constants.vsViewKindAny),
                containingProject,
                projectItem.GetProjectItemFullPath(),
                new Lazy<string>(() => GetItemExplorerTreePath(projectItem)),
                projectItem.Kind != EnvDTE.Constants.vsProjectItemKindPhysicalFolder,
                new Lazy<string>(() => GetDefaultNamespace(projectItem))
                );
        }

        private string GetDefaultNamespace(EnvDTE.ProjectItem addedItem)
        {
            var defaultNamespace =  addedItem.ContainingProject.Properties.Item("DefaultNamespace").Value as string;
            // Falls back to RootNamespace when DefaultNamespace is null or empty.
            if (string.IsNullOrEmpty(defaultNamespace))
                defaultNamespace = addedItem.ContainingProject.Properties.Item("RootNamespace").Value as string;
            return defaultNamespace;
        }

        private string GetTargetFramework(EnvDTE.Project project)
        {
            return project.Properties?.Item("TargetFrameworkMoniker")?.Value;
        }

        private static string GetItemExplorerTreePath(EnvDTE.ProjectItem item)
        {
            var names = new List<string>();

            EnvDTE.ProjectItem currentItem = item;

            // Climbs through each item's owning collection to its parent, gathering names from the
            // item upward; the walk ends when the parent is null or reading it throws.
            while (currentItem != null)
            {
                names.Add(currentItem.Name);
                try
                {
                   currentItem = currentItem.Collection?.Parent;
                }
                catch
                {
                    break;
                }
            }

            // The project name is added last and the list is then reversed, so the joined path
            // reads from the project down to the item.
            names.Add(item.ContainingProject.Name);
            names.Reverse();

            return string.Join("\\", names);
        }

        private static string GetOutputAssembly(string path)
        {
            // A runtimeconfig file stands for an executable, e.g. "Web.runtimeconfig.json" becomes
            // "Web.exe".
            if (path?.EndsWith(".runtimeconfig.json", StringComparison.CurrentCultureIgnoreCase) == true)  
            {
                path = path.Substring(0, path.Length - ".runtimeconfig.json".Length) + ".exe";
                
            } 
            // Swaps .dll and .exe only when the given file is missing and the other one exists;
            // e.g. a missing "bin\Web.dll" with "bin\Web.exe" present returns the exe, and if
            // neither exists the path is kept as is.
            if (path.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase) && !File.Exists(path))
            {
                var exe = Path.ChangeExtension(path, ".exe");
                if (File.Exists(exe))
                {
                    path = exe;
                }
            }
            else if (path.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase) && !File.Exists(path))
            {
                var dll = Path.ChangeExtension(path, ".dll");
                if (File.Exists(dll))
                {
                    path = dll;
                }
            }
            return path;
        }

        private static string GetProjectPath(EnvDTE.Project project)
        {
            // First local file of the active configuration's Built output group, or "" when that
            // group cannot be read.
            var outputAssembly = GetProjectFilePathsByType(project, ProjectFileType.BuiltFiles)?.FirstOrDefault() ?? "";

            // Any failure while reading the configuration leaves the output-group candidate
            // unchanged.
            try
            {
                var fullPath = project.Properties.TryGetProperty("FullPath")?.Value as string;
                var outputPath = (string)project.ConfigurationManager.ActiveConfiguration.Properties
                                    .TryGetProperty("OutputPath").Value;

                if (!string.IsNullOrEmpty(outputPath) && !string.IsNullOrEmpty(fullPath))
                {
                    // E.g. FullPath "C:\src\Web\", OutputPath "bin\Debug\" and a built file
                    // "...\Web.dll" give "C:\src\Web\bin\Debug\Web.dll".
                    var assemblyFullPath = Path.Combine(fullPath, outputPath, Path.GetFileName(outputAssembly));
                    // The combined path wins if it exists, or if the output-group candidate does
                    // not exist, which includes the "" case.
                    if (File.Exists(assemblyFullPath) || !File.Exists(outputAssembly))
                    {
                        outputAssembly = assemblyFullPath;
                    }
                }
            }
            catch
            {
            }

            return outputAssembly;
        }

        private string GetProjectGlobalNamespace(EnvDTE.Project project)
        {
            return project.Properties?.Item("DefaultNamespace")?.Value?.ToString();
        }

        private static List<string> GetProjectFilePathsByType(EnvDTE.Project project, string type)
        {
            try
            {
                // Looks up an output group by the name passed in; any exception from here on makes
                // the method return null instead of a list.
                var fileGroup = project.ConfigurationManager.ActiveConfiguration
                    .OutputGroups.Item(type);
                var filePaths = new List<string>();

                foreach (string fileUrl in fileGroup.FileURLs)
                {
                    var url = new Url(fileUrl);
                    // Only file URLs are kept, each converted to a local file system path.
                    if (!url.IsFile)
                    {
                        continue;
                    }

                    filePaths.Add(url.Uri.LocalPath);
                }
                return filePaths;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Output group names used as keys for OutputGroups.Item; only BuiltFiles is read in this
        /// class.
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
