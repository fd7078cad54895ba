/*
 * Converts between physical file paths and web-style paths relative to an application root. Paths
 * are normalized to forward slashes, and directories get a trailing slash, which
 * Uri.MakeRelativeUri needs in order to treat the root as a folder rather than a file. The root is
 * stored in that normalized form at construction. A blank root disables relativizing, so paths
 * pass through unchanged. Physical paths are produced with backslashes.
 */
using System;
using System.IO;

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
            ApplicationPhisicalPath = ToNormalizedDirectoryPath(applicationPhysicalPath);
        }

        /// <summary>
        /// Example: with root "C:\app", stored as "C:/app/", and the file "C:\app\Views\a.dothtml",
        /// the relative URI is "Views/a.dothtml". Its directory name is then normalized to "Views".
        /// </summary>
        public string GetDirectoryWebPath(string fullFilePath)
        {
            var filePath = ToNormalizedPath(fullFilePath);

            // UnescapeDataString reverses the percent-encoding Uri applies, such as %20 for
            // spaces.
            var directoryPath = string.IsNullOrWhiteSpace(ApplicationPhisicalPath) ? filePath : Uri.UnescapeDataString(new Uri(ApplicationPhisicalPath).MakeRelativeUri(new Uri(filePath)).ToString());

            return ToNormalizedPath(Path.GetDirectoryName(directoryPath));
        }

        public string EnsureFileWebPath(string directoryPath, string name, string extension)
        {
            var filePath = Path.Combine(ToNormalizedDirectoryPath(directoryPath), name + "." + extension);
            // Only rooted paths can be made relative to the root. A relative input is returned as
            // built, already using forward slashes.
            if (Path.IsPathRooted(filePath))
            {
                return string.IsNullOrWhiteSpace(ApplicationPhisicalPath)
                    ? filePath
                    : Uri.UnescapeDataString(new Uri(ApplicationPhisicalPath!).MakeRelativeUri(new Uri(filePath)).ToString());
            }
            else
            {
                return filePath;
            }
        }

        /// <summary>
        /// Example: directory "Views/Admin", name "x" and extension "dothtml" give
        /// "Views/Admin/x.dothtml", then ["Views", "Admin"]. A file directly under the root yields
        /// a single empty segment.
        /// </summary>
        public string[] GetProjectDirectories(string directoryPath, string name, string extension)
        {
            var webPath = EnsureFileWebPath(directoryPath, name, extension);
            return ToNormalizedPath(Path.GetDirectoryName(webPath)).Split('/');
        }

        /// <summary>
        /// A relative directory is resolved against the root. Example: "Views" under root "C:/app/"
        /// becomes "C:\app\Views\x.dothtml".
        /// </summary>
        public string EnsureFilePathPhysicalPath(string directoryPath, string name, string extension)
        {
            var normalizedDirectoryPath = ToNormalizedDirectoryPath(directoryPath);
            var physicalDirectoryPath = Path.IsPathRooted(normalizedDirectoryPath)
                    ? normalizedDirectoryPath
                    : Path.Combine(ApplicationPhisicalPath, normalizedDirectoryPath);

            return Path.Combine(
                physicalDirectoryPath,
                name + "." + extension)
                .Replace('/', '\\');
        }

        private static string ToNormalizedPath(string path)
        {
            return path.Replace('\\', '/');
        }

        private static string ToNormalizedDirectoryPath(string directoryPath)
        {
            // Blank input maps to an empty string with no slash, so Path.Combine treats it as no
            // directory.
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                return string.Empty;
            }

            var path = ToNormalizedPath(directoryPath);

            if (!path.EndsWith("/"))
            {
                return path + "/";
            }

            return path;
        }
    }
}
