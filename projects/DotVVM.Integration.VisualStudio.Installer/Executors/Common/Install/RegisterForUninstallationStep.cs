/*
 * Install step that writes the per-user uninstall registry entry, so the product appears in the
 * installed-programs list and runs the copied installer with an uninstall switch.
 */
using System;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using Microsoft.Win32;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.Common.Install
{
    public class RegisterForUninstallationStep : ExecutorStepBase<InstallState>
    {
        protected override Task ExecuteCore()
        {
            // The subkey is named by the braced form of UninstallGuid and created if missing.
            // DeleteDotvvmUninstallerRegistryKeyStep removes the same key.
            var regKey = RegistryHelper.OpenPath(Registry.CurrentUser, RegistryKeyStrategy.CreateIfNotExists,
                State.UninstallRegKeyPath, State.UninstallGuid.ToString("B"));

            regKey.SetValue("DisplayName", "DotVVM for Visual Studio");
            regKey.SetValue("Publisher", "PRIRONIA s.r.o.");
            regKey.SetValue("DisplayIcon", State.InstallerBackupExePath);
            regKey.SetValue("URLInfoAbout", "https://www.vsextension.example");
            regKey.SetValue("Contact", "info@vsextension.example");
            // Local date as eight digits, year then month then day.
            regKey.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
            // Quoting the path keeps one containing spaces as a single argument: C:\My
            // Apps\setup.exe becomes "C:\My Apps\setup.exe" -uninstall.
            regKey.SetValue("UninstallString", $"\"{State.InstallerBackupExePath}\" -uninstall");

            return Task.CompletedTask;
        }
    }
}
