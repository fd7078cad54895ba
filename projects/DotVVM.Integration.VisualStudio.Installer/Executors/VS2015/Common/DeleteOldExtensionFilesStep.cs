/*
 * Deletes earlier DotVVM extension folders from every profile extensions folder in State, skipping
 * any folder that is missing entirely. Each immediate subfolder is removed through
 * SafeDeleteDirectory when any file directly inside it has a name containing
 * DotVVM.VS2015Extension or DotVVM.Integration, ignoring case.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Common
{
    public class DeleteOldExtensionFilesStep : ExecutorStepBase<CommonState>
    {
        protected override async Task ExecuteCore()
        {
            foreach (string extensionsFolder in State.VisualStudioProfileExtensionsFolders)
            {
                await DeleteDotvvmFromExtensionsFolder(extensionsFolder);
            }
        }

        private async Task DeleteDotvvmFromExtensionsFolder(string extensionsFolder)
        {
            if (Directory.Exists(extensionsFolder))
            {
                foreach (var directory in Directory.GetDirectories(extensionsFolder))
                {
                    if (IsDotvvmExtensionDirectory(directory))
                    {
                        await FileSystemHelper.SafeDeleteDirectory(directory);
                    }
                }
            }
        }

        private bool IsDotvvmExtensionDirectory(string directory)
        {
            // Only files directly in the folder count, not nested ones. For example,
            // DOTVVM.integration.Common.dll matches.
            var files = Directory.GetFiles(directory).Select(Path.GetFileName);
            return files.Any(f =>
                    f.IndexOf("DotVVM.VS2015Extension", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    f.IndexOf("DotVVM.Integration", System.StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
