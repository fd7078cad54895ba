/*
 * Uninstall step that removes the uninstall registry entry written by
 * RegisterForUninstallationStep.
 */
using System;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using Microsoft.Win32;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.Common.Uninstall
{
    public class DeleteDotvvmUninstallerRegistryKeyStep : ExecutorStepBase<UninstallState>
    {
        protected override async Task ExecuteCore()
        {
            // ReturnNullIfNotExists lets a missing parent key be skipped quietly instead of
            // failing.
            var uninstallRegKey = RegistryHelper.OpenPath(Registry.CurrentUser, RegistryKeyStrategy.ReturnNullIfNotExists,
                State.UninstallRegKeyPath);

            if (uninstallRegKey != null)
            {
                await RegistryHelper.DeleteRegistrySubKey(uninstallRegKey, State.UninstallGuid.ToString("B"));
            }
        }
    }
}
