using System.IO;
using System.Text;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Samples.Base
{
    /// <summary>
    /// A project that is just a folder on disk, for generating a sample without Visual Studio.
    /// </summary>
    public class FolderProject : IProject
    {
        private readonly string projectPath;

        public FolderProject(string projectPath)
        {
            this.projectPath = Path.GetFullPath(projectPath);
        }

        public void AddFile(string filePath, string fileContent, Encoding encoding)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, fileContent, encoding);
        }

        public string GetProjectPath()
        {
            return projectPath;
        }
    }
}
