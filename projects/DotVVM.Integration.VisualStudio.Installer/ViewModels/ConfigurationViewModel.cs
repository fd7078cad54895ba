using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Base;
using DotVVM.Integration.VisualStudio.Installer.Executors;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using DotVVM.Integration.VisualStudio.Installer.Providers;

namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    /// <summary>
    /// Step where the user picks, for each Visual Studio found, whether to install, upgrade, repair, uninstall or keep
    /// the extension. Continue checks the requirements, makes sure Visual Studio is not running and runs the executors.
    /// </summary>
    public class ConfigurationViewModel : ViewModelBase
    {
        private readonly IVisualStudioInstallationProvider visualStudioInstallationProvider;
        private readonly AppConfiguration appConfiguration;

        public ConfigurationViewModel(IVisualStudioInstallationProvider visualStudioInstallationProvider, AppConfiguration appConfiguration)
        {
            this.visualStudioInstallationProvider = visualStudioInstallationProvider;
            this.appConfiguration = appConfiguration;
        }

        /// <summary>
        /// Set by MainViewModel when it builds the sequence (not injected, as MainViewModel holds this view model).
        /// </summary>
        internal MainViewModel MainViewModel { get; set; }

        public ObservableCollection<VersionCheckBox> Versions { get; } = new ObservableCollection<VersionCheckBox>();

        public bool CanContinue => Versions.Any(v => v.ShouldInstall || v.ShouldUpgrade || v.ShouldRepair || v.ShouldUninstall);

        /// <summary>
        /// One row per installed Visual Studio, offering the actions that fit the extension version found there.
        /// With -uninstall, uninstalling is preselected where the extension is installed.
        /// </summary>
        public void DetermineVisualStudioVersions()
        {
            var versionToInstall = Version.Parse(MainViewModel.VersionToInstall);
            Versions.Clear();
            foreach (var version in visualStudioInstallationProvider.GetInstalledVersions())
            {
                var row = new VersionCheckBox(version, versionToInstall);
                if (string.IsNullOrEmpty(version.CurrentlyInstalledExtensionVersion))
                {
                    row.CanInstall = true;
                    row.CanKeep = true;
                    row.ShouldInstall = !appConfiguration.Uninstall;
                    row.ShouldKeep = appConfiguration.Uninstall;
                }
                else
                {
                    Version.TryParse(version.CurrentlyInstalledExtensionVersion, out var installed);
                    row.IsNewerThanInstaller = installed > versionToInstall;
                    row.CanUpgrade = installed == null || installed < versionToInstall;
                    row.CanRepair = installed == versionToInstall;
                    row.CanUninstall = true;
                    row.CanKeep = true;
                    row.ShouldUninstall = appConfiguration.Uninstall;
                    row.ShouldUpgrade = !appConfiguration.Uninstall && row.CanUpgrade;
                    row.ShouldKeep = !row.ShouldUninstall && !row.ShouldUpgrade;
                }
                row.CheckedValueChanged += () => NotifyOfPropertyChange(nameof(CanContinue));
                Versions.Add(row);
            }
            NotifyOfPropertyChange(nameof(CanContinue));
        }

        public async Task Continue()
        {
            var requirements = Versions.Select(v => v.GetRequirements(visualStudioInstallationProvider)).Where(r => r != null).ToList();
            if (!MainViewModel.CheckRequirements(requirements))
                return;

            await MainViewModel.EnsureVisualStudioNotRunning();

            var executors = Versions.Select(v => v.GetExecutor(visualStudioInstallationProvider)).Where(e => e != null).ToList();
            // The installer registers itself for uninstallation after an install, and removes that entry once
            // the extension is gone from every Visual Studio.
            if (Versions.Any(v => v.ShouldInstall || v.ShouldUpgrade || v.ShouldRepair))
                executors.Add(new InstallationExecutor { State = new InstallState { InstallerDirectory = PathsHelper.GetInstallerDirectory() } });
            else if (Versions.All(v => v.ShouldUninstall || !v.CanUninstall))
                executors.Add(new UninstallationExecutor { State = new UninstallState() });

            await MainViewModel.ExecuteInstallationTasks(executors);
        }
    }
}
