// The host's job that lists a project's items with the icons Solution Explorer shows for them.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        /// <summary>
        /// Each node of the opened project's tree (the project, its folders and items) with its icon: the image moniker
        /// (image manifest GUID and index) a project tree properties provider gave it, or "(default)".
        /// </summary>
        public IList<string> FileIcons(string projectDirectory)
        {
            var directory = Path.GetFullPath(projectDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var project = host.Solution.Projects.Single(p => p.ProjectDirectory == directory);
            return HostProjectTree.Build(host, project, HostProjectTree.CSharpCapabilities)
                .Select(n => $"{(n.Path.Length == 0 ? project.Name : n.Path)} [{n.Flags}] {n.Icon?.ToString() ?? "(default)"}")
                .ToList();
        }
    }
}
