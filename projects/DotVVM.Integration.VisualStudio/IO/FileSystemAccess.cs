using System.ComponentModel.Composition;
using System.IO;

namespace DotVVM.Integration.VisualStudio.IO
{
    public interface IFileSystemAccess
    {
        bool FileExists(string path);

        bool DirectoryExists(string path);

        void DeleteFile(string path);

        void DeleteDirectory(string path, bool recursive);

        void Copy(string sourcePath, string destinationPath);

        string GetEnclosingDirectoryPath(string path);

        FileInfo[] GetFilesInDirectory(string directoryPath);
    }

    [Export(typeof(IFileSystemAccess))]
    public class FileSystemAccess : IFileSystemAccess
    {
        public bool FileExists(string path) => File.Exists(path);

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public void DeleteFile(string path) => File.Delete(path);

        public void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);

        /// <summary>
        /// An existing destination file is overwritten.
        /// </summary>
        public void Copy(string sourcePath, string destinationPath) => File.Copy(sourcePath, destinationPath, true);

        /// <summary>
        /// A path that ends with a separator names a directory, which is its own enclosing
        /// directory.
        /// </summary>
        public string GetEnclosingDirectoryPath(string path) => Path.GetDirectoryName(path);

        public FileInfo[] GetFilesInDirectory(string directoryPath) => new DirectoryInfo(directoryPath).GetFiles();
    }
}
