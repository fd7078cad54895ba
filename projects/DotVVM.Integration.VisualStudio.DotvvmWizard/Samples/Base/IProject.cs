using System.Text;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Samples.Base
{
    /// <summary>
    /// The project a sample is generated into.
    /// </summary>
    public interface IProject
    {
        /// <summary>
        /// Writes the file at the full path <paramref name="filePath"/> and adds it to the project.
        /// </summary>
        void AddFile(string filePath, string fileContent, Encoding encoding);

        /// <summary>
        /// Full path of the project folder.
        /// </summary>
        string GetProjectPath();
    }
}
