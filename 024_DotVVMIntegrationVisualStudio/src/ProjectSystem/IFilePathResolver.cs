/*
 * Maps between an application's physical directory and web paths, building both web and physical
 * file paths from a directory, name and extension.
 */
namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
	public interface IFilePathResolver
    {
        string ApplicationPhisicalPath { get; }

        string GetDirectoryWebPath(string fullFilePath);

        string EnsureFileWebPath(string directoryPath, string name, string extension);

        string EnsureFilePathPhysicalPath(string directoryPath, string name, string extension);
    }
}
