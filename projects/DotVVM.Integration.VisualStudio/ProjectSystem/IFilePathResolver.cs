namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    /// <summary>
    /// Represents something that can make sensible guesses about what the http path is for the given phisical path.
    /// </summary>
    public interface IFilePathResolver
    {
        string ApplicationPhisicalPath { get; }

        string GetDirectoryWebPath(string fullFilePath);

        string EnsureFileWebPath(string directoryPath, string name, string extension);

        string EnsureFilePathPhysicalPath(string directoryPath, string name, string extension);

        /// <summary>
        /// Returns an array, so one file name and extension can map to several directories.
        /// </summary>
        string[] GetProjectDirectories(string directoryPath, string name, string extension);
    }
    public interface IFilePathResolverProvider
    {
        /// <summary>
        /// Creates a resolver for one application physical path.
        /// </summary>
        IFilePathResolver Create(string applicationPhysicalPath);
    }
}
