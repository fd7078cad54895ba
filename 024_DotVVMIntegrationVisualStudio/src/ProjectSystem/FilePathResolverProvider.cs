/*
 * Converts between physical file paths and web paths relative to an application root. The provider
 * builds one resolver per root. Paths are normalized to forward slashes, and directories get a
 * trailing slash so Uri.MakeRelativeUri treats the root as a folder. Relative results are
 * unescaped, and physical results use backslashes.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using System;
using System.Composition;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public class FilePathResolverProvider : IFilePathResolverProvider
    {
        public IFilePathResolver Create(string applicationPhysicalPath)
            => new FilePathResolver(applicationPhysicalPath);
    }

    public class FilePathResolver : IFilePathResolver
    {
        public string ApplicationPhisicalPath { get; }

        public FilePathResolver(string applicationPhysicalPath)
        {
            
            // A null or whitespace root becomes empty, and the methods below then return paths
            // without making them relative.
            ApplicationPhisicalPath = ToNormalizedDirectoryPath(applicationPhysicalPath);
        }

        public string GetDirectoryWebPath(string fullFilePath)
        {
            var normalizedFilePath = ToNormalizedPath(fullFilePath);
            // Example: root "C:\App" becomes "C:/App/", and file "C:\App\Views\Home.dothtml" gives
            // relative "Views/Home.dothtml", whose directory is returned as "Views".
            // UnescapeDataString turns "%20" back into spaces.
            return ToNormalizedPath(System.IO.Path.GetDirectoryName(
                string.IsNullOrWhiteSpace(ApplicationPhisicalPath) 
                  ? normalizedFilePath : Uri.UnescapeDataString(new Uri(ApplicationPhisicalPath).MakeRelativeUri(new Uri(normalizedFilePath)).ToString())));
        }

        public string EnsureFileWebPath(string directoryPath, string name, string extension)
        {
            var result = System.IO.Path.Combine(ToNormalizedDirectoryPath(directoryPath), $"{name}.{extension}");
            // Only rooted results are made relative to the root. For example, directory "Views",
            // name "Home" and extension "dothtml" give "Views/Home.dothtml", which is returned
            // unchanged.
            if(System.IO.Path.IsPathRooted(result))
            {
                return string.IsNullOrWhiteSpace(ApplicationPhisicalPath)
                    ? result :  Uri.UnescapeDataString(new Uri(ApplicationPhisicalPath).MakeRelativeUri(new Uri(result)).ToString());
            }
            return result;
        }

        public string EnsureFilePathPhysicalPath(string directoryPath, string name, string extension)
        {
            var directoryPathNormalized = ToNormalizedDirectoryPath(directoryPath);
            // A relative directory is joined under the root. The final Replace turns every
            // separator into a backslash.
            return System.IO.Path.Combine(System.IO.Path.IsPathRooted(directoryPathNormalized)
                ? directoryPathNormalized : System.IO.Path.Combine(ApplicationPhisicalPath, directoryPathNormalized),
                $"{name}.{extension}").Replace('/','\\');
        }

        private static string ToNormalizedPath(string path)
        {
            return path.Replace('\\', '/');
        }

        private static string ToNormalizedDirectoryPath(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                return string.Empty;
            }
            var normalized = ToNormalizedPath(directoryPath);
            // Without the trailing slash, MakeRelativeUri against "C:/App" would treat "App" as a
            // file and return "App/Views/...".
            if (!normalized.EndsWith("/"))
            {
                return $"{normalized}/";
            }
            return normalized;
        }
    }
}
