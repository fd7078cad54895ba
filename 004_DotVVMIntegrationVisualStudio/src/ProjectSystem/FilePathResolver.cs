/*
 * Converts between physical file paths and paths relative to an application root for DotVVM markup
 * files. FilePathResolver normalizes separators to forward slashes, and it stores the root with a
 * trailing slash so that Uri.MakeRelativeUri produces paths inside that root. Physical paths are
 * rebuilt with backslashes. DteUndoContextWrap groups editor changes under one DTE undo context
 * and closes it only if it opened it.
 */
using System;
using System.IO;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public class FilePathResolverProvider : IFilePathResolverProvider
    {
        public IFilePathResolver Create(string applicationPhysicalPath)
        {
            return new FilePathResolver(applicationPhysicalPath);
        }
    }

    public class FilePathResolver : IFilePathResolver
    {
        public string ApplicationPhisicalPath { get; }

        public FilePathResolver(string applicationPhysicalPath)
        {
            // An empty or whitespace root becomes an empty string, and the methods below then
            // return paths without making them relative.
            this.ApplicationPhisicalPath = ToNormalizedDirectoryPath(applicationPhysicalPath);
        }

        public string GetDirectoryWebPath(string fullFilePath)
        {
            var normalizedFileFullPath = ToNormalizedPath(fullFilePath);
            // With root C:/App/ and file C:/App/Views/Home.dothtml, the relative URI is
            // Views/Home.dothtml; UnescapeDataString turns %20 back into spaces.
            var relativeFilePath = string.IsNullOrWhiteSpace(ApplicationPhisicalPath)
                ? normalizedFileFullPath
                : Uri.UnescapeDataString(new Uri(ApplicationPhisicalPath).MakeRelativeUri(new Uri(normalizedFileFullPath)).ToString());

            // Path.GetDirectoryName can return backslash separators, so the result is normalized
            // again. The example above gives Views.
            return ToNormalizedPath(Path.GetDirectoryName(relativeFilePath));
        }

        public string EnsureFileWebPath(string directoryPath, string name, string extension)
        {
            var normalizedDirectoryPath = ToNormalizedDirectoryPath(directoryPath);
            var filePath = Path.Combine(normalizedDirectoryPath, name + "." + extension);

            // Only rooted paths are made relative to the root. A relative directory such as Views
            // with name Home and extension dothtml gives Views/Home.dothtml unchanged.
            if (Path.IsPathRooted(filePath))
            {
                return string.IsNullOrWhiteSpace(ApplicationPhisicalPath)
                    ? filePath
                    : Uri.UnescapeDataString(new Uri(ApplicationPhisicalPath).MakeRelativeUri(new Uri(filePath)).ToString());
            }
            else
            {
                return filePath;
            }
        }

        /// <summary>
        /// Views/Admin/Home.dothtml gives ["Views", "Admin"], while a file with no directory gives
        /// a single empty string.
        /// </summary>
        public string [] GetProjectDirectories(string directoryPath, string name, string extension) => ToNormalizedPath(Path.GetDirectoryName(EnsureFileWebPath(directoryPath, name, extension))).Split('/');

        public string EnsureFilePathPhysicalPath(string directoryPath, string name, string extension)
        {
            var normalizedDirectoryPath = ToNormalizedDirectoryPath(directoryPath);
            // A relative directory is placed under the application root. Root C:/App/ with
            // directory Views gives C:\App\Views\Home.dothtml after the slashes are turned into
            // backslashes.
            return Path.Combine(Path.IsPathRooted(normalizedDirectoryPath)
                ? normalizedDirectoryPath
                : Path.Combine(ApplicationPhisicalPath, normalizedDirectoryPath), name + "." + extension).Replace('/', '\\');
        }

        private static string ToNormalizedPath(string path) => path.Replace('\\', '/');
        private static string ToNormalizedDirectoryPath(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                return string.Empty;
            }
            var normalizedPath = ToNormalizedPath(directoryPath);
            //After combining directory with file, the FilePathResolver.GetDirectoryWebPath will return the directory without trailing slash
            //so we need to make the directory also end with the slash.
            return !normalizedPath.EndsWith("/") ? normalizedPath + "/" : normalizedPath;
        }
    }

    public class DteUndoContextWrap : IUndoContext
    {
        private EnvDTE80.DTE2 dte;
        /// <summary>
        /// Resolved from the global service provider on first use and cached for Dispose.
        /// </summary>
        private EnvDTE80.DTE2 RawDTE => dte ?? (dte = Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(EnvDTE.DTE)).CastTo<EnvDTE80.DTE2>());
        public string Name { get; }
        public bool IsOpenedHere { get; }

        public DteUndoContextWrap(string name)
        {
            Name = name;
            // When an undo context is already open, this wrapper joins it and leaves closing it to
            // whoever opened it.
            if (!RawDTE.UndoContext.IsOpen)
            {
                RawDTE.UndoContext.Open(name);
                IsOpenedHere = true;
            }
        }

        public void Dispose()
        {
            // Closes the context only when this instance opened it, so nested wrappers do not
            // close an outer context early.
            if (IsOpenedHere)
            {
                RawDTE.UndoContext.Close();
            }
        }
    }
}
