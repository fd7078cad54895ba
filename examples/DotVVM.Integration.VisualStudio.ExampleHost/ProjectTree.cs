// Stand-in for the project system's tree of a project (what Solution Explorer shows): the project node, its folders and
// items, each with the flags the project system gives it; as the project system does, it asks the composition's
// IProjectTreePropertiesProvider parts that apply to the project's capabilities (in their order) for each node's
// properties, here the icon.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.ProjectSystem;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed class HostProjectTree
    {
        /// <summary>The capabilities of a C# project, as the project system gives them to AppliesTo.</summary>
        public static readonly string[] CSharpCapabilities = { "CSharp", "Managed", "AssemblyReferences" };

        private HostProjectTree(string path, ProjectTreeFlags flags, ProjectImageMoniker icon)
        {
            Path = path;
            Flags = flags;
            Icon = icon;
        }

        /// <summary>The node's path relative to the project folder ("" for the project node).</summary>
        public string Path { get; }
        public ProjectTreeFlags Flags { get; }
        /// <summary>The icon a provider set, or null for the project system's default.</summary>
        public ProjectImageMoniker Icon { get; }

        /// <summary>The nodes of the project: the project, then each folder and item in path order.</summary>
        public static IList<HostProjectTree> Build(VisualStudioHost host, HostProjectHierarchy project, IEnumerable<string> capabilities)
        {
            var providers = host.ExportProvider.GetExports<IProjectTreePropertiesProvider, IDictionary<string, object>>()
                .Where(e => !e.Metadata.TryGetValue("AppliesTo", out var appliesTo) || capabilities.Contains(appliesTo as string))
                .OrderByDescending(e => e.Metadata.TryGetValue("OrderPrecedence", out var order) ? (int)order : 0)
                .Select(e => e.Value)
                .ToList();
            var files = project.Files.Select(f => f.Substring(project.ProjectDirectory.Length)).ToList();
            var folders = files.SelectMany(f => Ancestors(System.IO.Path.GetDirectoryName(f))).Distinct();
            var nodes = new[] { ("", ProjectTreeFlags.Common.ProjectRoot) }
                .Concat(folders.Select(f => (f, ProjectTreeFlags.Common.Folder)))
                .Concat(files.Select(f => (f, ProjectTreeFlags.Common.ProjectItem)))
                .OrderBy(n => n.Item1, StringComparer.Ordinal);
            return nodes.Select(n =>
            {
                var values = new PropertyValues(n.Item2);
                var context = new PropertyContext(n.Item1.Length == 0 ? project.Name : System.IO.Path.GetFileName(n.Item1));
                foreach (var provider in providers)
                    provider.CalculatePropertyValues(context, values);
                return new HostProjectTree(n.Item1, n.Item2, values.Icon);
            }).ToList();
        }

        private static IEnumerable<string> Ancestors(string folder)
        {
            for (; !string.IsNullOrEmpty(folder); folder = System.IO.Path.GetDirectoryName(folder))
                yield return folder;
        }

        private sealed class PropertyContext : IProjectTreeCustomizablePropertyContext
        {
            public PropertyContext(string itemName) { ItemName = itemName; }
            public string ItemName { get; }
        }

        private sealed class PropertyValues : IProjectTreeCustomizablePropertyValues
        {
            public PropertyValues(ProjectTreeFlags flags) { Flags = flags; }
            public ProjectTreeFlags Flags { get; }
            public ProjectImageMoniker Icon { get; set; }
        }
    }
}
