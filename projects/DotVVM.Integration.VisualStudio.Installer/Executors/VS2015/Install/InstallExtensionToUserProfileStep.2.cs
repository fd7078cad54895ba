/*
 * Install step that places the extension in a fixed per-version folder, by emptying that folder
 * and unzipping the .vsix file into it.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install
{
    public class InstallExtensionToUserProfileStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            // Stored in state so that later steps can use this directory for template fixes and
            // registry entries.
            State.ExtensionInstallDirectory = PathsHelper.GetStaticDotvvmExtensionDirectory(State.VisualStudioVersion);

            // Deleting first keeps files from an earlier install out of the new one.
            await FileSystemHelper.SafeDeleteDirectory(State.ExtensionInstallDirectory);

            await FileSystemHelper.ExtractZipFile(State.VsixPath, State.ExtensionInstallDirectory);
        }
    }
}
