using System.IO;
using System.Text;
using EnvDTE;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers
{
    /// <summary>
    /// Access to Visual Studio's automation object and the project operations the wizard needs.
    /// </summary>
    public static class DTEHelper
    {
        /// <summary>
        /// Visual Studio's automation object; the wizard sets it from the object Visual Studio hands
        /// to RunStarted.
        /// </summary>
        public static DTE DTE { get; set; }

        public static string GetProjectPath(Project project)
        {
            return Path.GetDirectoryName(project.FullName);
        }

        public static void AddFileToProject(Project project, string filePath, string fileContent, Encoding encoding)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, fileContent, encoding);
            project.ProjectItems.AddFromFile(filePath);
        }
    }
}
