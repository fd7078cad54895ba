/*
 * Install step that registers the installed extension with Visual Studio's extension manager. It
 * writes an enabled-extension entry that points at the install directory, and a type entry, both
 * under the key for State.VisualStudioVersion.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install
{
    public class AddExtensionRegistryEntriesStep : ExecutorStepBase<InstallState>
    {
        protected override Task ExecuteCore()
        {
            // The extension manager key and both subkeys below are created if they do not exist
            // yet.
            var extensionManagerKey = RegistryHelper.OpenExtensionManagerKey(State.VisualStudioVersion,
                RegistryKeyStrategy.CreateIfNotExists);

            // The Pro extension ID is used here, not FreeExtensionId.
            AddExtensionManagerEnabledExtension(extensionManagerKey, State.ProExtensionId);

            AddExtensionManagerExtensionTypes(extensionManagerKey, State.ProExtensionId);

            return Task.CompletedTask;
        }


        private void AddExtensionManagerEnabledExtension(Microsoft.Win32.RegistryKey extensionManagerKey,
            string extensionId)
        {
            var key = RegistryHelper.OpenPath(extensionManagerKey, RegistryKeyStrategy.CreateIfNotExists,
                "EnabledExtensions");

            // The value name joins the ID and version with a comma, so ID "X" with version "1.2"
            // gives "X,1.2". The data is ExtensionInstallDirectory, so
            // InstallExtensionToUserProfileStep must run first.
            key.SetValue($"{extensionId},{State.ExtensionVersionToInstall}", State.ExtensionInstallDirectory, Microsoft.Win32.RegistryValueKind.String);
        }

        private void AddExtensionManagerExtensionTypes(Microsoft.Win32.RegistryKey extensionManagerKey,
            string extensionId)
        {
            var key = RegistryHelper.OpenPath(extensionManagerKey, RegistryKeyStrategy.CreateIfNotExists,
                "ExtensionTypes");

            // Uses the same "id,version" name as the enabled entry, with data "Tool".
            key.SetValue($"{extensionId},{State.ExtensionVersionToInstall}", "Tool",
                Microsoft.Win32.RegistryValueKind.String);
        }
    }
}
