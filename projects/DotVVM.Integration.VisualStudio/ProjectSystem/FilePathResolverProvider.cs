/*
 * Converts between physical file paths and web-style paths relative to an application root. The
 * factory builds a FilePathResolver for one root, normalized once to forward slashes with a
 * trailing slash, or empty when blank. When a root is set, the web-path methods use
 * Uri.MakeRelativeUri and unescape the result. EnsureFilePathPhysicalPath goes the other way: it
 * anchors relative directories at the root and returns a backslash path.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using DotVVM.Integration.VisualStudio.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public class FilePathResolverProvider: IFilePathResolverProvider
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
            // "C:\app" becomes "C:/app/". The trailing slash matters because MakeRelativeUri
            // treats a last segment without one as a file, which would leave "app/" in relative
            // results.
            this.ApplicationPhisicalPath = ToNormalizedDirectoryPath(applicationPhysicalPath);
        }

        /// <summary>
        /// With an application root, the result is relative to it. For example, root "C:/app/" and
        /// file "C:/app/Views/a.dothtml" give "Views". Percent-escapes of the Uri form, such as
        /// "%20" for a space, are decoded.
        /// </summary>
        public string GetDirectoryWebPath(string fullFilePath)
        {
            var path = ToNormalizedPath(fullFilePath);
            var directoryPath = Path.GetDirectoryName(string.IsNullOrWhiteSpace(ApplicationPhisicalPath) ? path : Uri.UnescapeDataString(new Uri(ApplicationPhisicalPath).MakeRelativeUri(new Uri(path)).ToString()));
            // Path.GetDirectoryName returns backslash separators, so the result is normalized to
            // "/" again.
            return ToNormalizedPath(directoryPath);
        }

        /// <summary>
        /// Directory "Views", name "Page" and extension "dothtml" give "Views/Page.dothtml". A
        /// rooted "C:\app\Views" with root "C:/app/" gives the same result. Relative directories
        /// are returned without unescaping, and a blank directory gives just "Page.dothtml".
        /// </summary>
        public string EnsureFileWebPath(string directoryPath, string name, string extension)
        {
            var path = ToNormalizedDirectoryPath(directoryPath);
            path = Path.Combine(path, name + '.' + extension);
            if (Path.IsPathRooted(path)) {
                if (string.IsNullOrWhiteSpace(ApplicationPhisicalPath)) return path;
                else return Uri.UnescapeDataString(new Uri(ApplicationPhisicalPath).MakeRelativeUri(new Uri(path)).ToString());
            }
            return path;            
        }


        public string[] GetProjectDirectories(string directoryPath, string name, string extension)
        {
            var filePath = EnsureFileWebPath(directoryPath, name, extension);
            // "Views/Sub/Page.dothtml" gives ["Views", "Sub"]. With no directory, GetDirectoryName
            // returns "", so the array holds a single empty string.
            return ToNormalizedPath(Path.GetDirectoryName(filePath)).Split('/');
        }

        public string EnsureFilePathPhysicalPath(string directoryPath, string name, string extension)
        {
            var normalizedDirectoryPath = ToNormalizedDirectoryPath(directoryPath);
            // Root "C:/app/" and directory "Views" give "C:/app/Views/"; the file part is appended
            // next, and the path is returned as "C:\app\Views\Page.dothtml".
            var path = Path.IsPathRooted(normalizedDirectoryPath) ? normalizedDirectoryPath : Path.Combine(this.ApplicationPhisicalPath, normalizedDirectoryPath);
            path = Path.Combine(path, name + '.' + extension);
            return path.Replace('/', '\\');
        }

        private static string ToNormalizedPath(string path) => path.Replace('\\', '/');

        private static string ToNormalizedDirectoryPath(string directoryPath)
        {
            // Blank input yields "" without a slash, so Path.Combine produces just the file name
            // or the root.
            if (string.IsNullOrWhiteSpace(directoryPath)) return string.Empty;

            var normalizedDirectoryPath = ToNormalizedPath(directoryPath);
            return normalizedDirectoryPath.EndsWith("/") ? normalizedDirectoryPath : normalizedDirectoryPath + '/';
        }
    }
}
