/*
 * Copies the extracted archive tree into each profile extensions folder listed in State.
 * DirectoryCopy walks the tree recursively and creates destination folders as it goes. At any
 * level that holds a .vsixmanifest file, it reads the version from that level's
 * extension.vsixmanifest. That level and everything below it then go into a
 * DotVVM.VS2015Extension.<version> subfolder instead.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install
{
    public class InstallExtensionToUserProfileStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            foreach (var targetDirectory in State.VisualStudioProfileExtensionsFolders)
            {
                DirectoryCopy(State.ExtractedArchivePath, targetDirectory, true);
            }

            await Task.CompletedTask;
        }

        private static void DirectoryCopy(string sourceDirPath, string destDirPath, bool copySubDirs)
        {
            var dir = new DirectoryInfo(sourceDirPath);

            // Get the subdirectories for the specified directory.
            var dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Directory does not exist: " + dir.FullName);
            }

            // If the destination directory doesn't exist, create it.
            FileSystemHelper.EnsureDirectoryExists(destDirPath);

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (var fi in files)
            {
                // Only the first match counts, because of the break. With version 1.2.3 the files
                // go to dest\DotVVM.VS2015Extension.1.2.3. If the version can't be read, the
                // folder name ends in a bare dot.
                if (IsVsixManifestFile(fi.Name))
                {
                    var extensionVersion = VsixManifestHelper.GetExtensionVersionFromManifest(dir.FullName);
                    var tempPath = Path.Combine(destDirPath, "DotVVM.VS2015Extension." + extensionVersion);
                    FileSystemHelper.EnsureDirectoryExists(tempPath);
                    destDirPath = tempPath;
                    break;
                }
            }

            foreach (var fi in files)
            {
                var filePath = Path.Combine(destDirPath, fi.Name);
                Debug.WriteLine(filePath);
                // Overwrite is on, so running over an earlier copy replaces the files instead of
                // throwing.
                fi.CopyTo(filePath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (var subdir in dirs)
                {
                    var destSubDirPath = Path.Combine(destDirPath, subdir.Name);
                    // Subfolders recurse under the possibly redirected destination, so they land
                    // inside the versioned folder too.
                    DirectoryCopy(subdir.FullName, destSubDirPath, copySubDirs);
                }
            }
        }

        private static bool IsVsixManifestFile(string file)
        {
            // The comparison is ordinal and case-sensitive, so .VSIXMANIFEST doesn't match. A null
            // extension gives false.
            return Path.GetExtension(file)?.Equals(".vsixmanifest") ?? false;
        }
    }
}
