using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Libman;
using EnvDTE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Shared.Libman
{
    /// <summary>
    /// Adds client-side libraries to the libman.json of a project; the LibMan build package restores
    /// them when the project builds.
    /// </summary>
    public class LibmanPackageManager
    {
        private const string LibmanFileName = "libman.json";
        private readonly Project project;

        public LibmanPackageManager(Project project)
        {
            this.project = project;
        }

        /// <summary>
        /// Each library goes to destinationFolder/lib/name; a library already listed is not added again.
        /// </summary>
        public void InstallPackages(string destinationFolder, IEnumerable<LibmanPackage> packages)
        {
            var filePath = Path.Combine(DTEHelper.GetProjectPath(project), LibmanFileName);
            var libman = File.Exists(filePath)
                ? JObject.Parse(File.ReadAllText(filePath))
                : new JObject { ["version"] = "1.0", ["defaultProvider"] = "cdnjs", ["libraries"] = new JArray() };
            var libraries = (JArray)libman["libraries"];

            foreach (var package in packages)
            {
                var library = package.PackageName + "@" + package.PackageVersion;
                if (libraries.Any(l => (string)l["library"] == library))
                {
                    continue;
                }
                libraries.Add(new JObject { ["library"] = library, ["destination"] = destinationFolder + "/lib/" + package.PackageName + "/" });
            }

            DTEHelper.AddFileToProject(project, filePath, libman.ToString(Formatting.Indented), Encoding.UTF8);
        }
    }
}
