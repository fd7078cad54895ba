/*
 * Represents one detected Visual Studio installation among the configuration choices, pairing its
 * version info with the extension version to install. Can* properties tell which actions are
 * offered, and Should* properties tell which one is chosen. Any change to a Should* property
 * raises CheckedValueChanged through the overridden notifier. From the chosen action the class
 * asks the installation provider for an executor and for the requirements to check, returning null
 * when nothing needs doing.
 */
using System;
using DotVVM.Integration.VisualStudio.Common.Data;
using DotVVM.Integration.VisualStudio.Installer.Base;
using DotVVM.Integration.VisualStudio.Installer.Executors;
using DotVVM.Integration.VisualStudio.Installer.Providers;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    public class VersionCheckBox : PropertyChangedBase
    {
        /// <summary>
        /// Installation data read by VersionName, InstallPath and the status text, and handed to
        /// the provider together with versionToInstall.
        /// </summary>
        private readonly VisualStudioVersionInfo version;
        private readonly Version versionToInstall;
        private bool canInstall;
        private bool canUpgrade;
        private bool canRepair;
        private bool canUninstall;
        private bool shouldInstall;
        private bool shouldUpgrade;
        private bool shouldRepair;
        private bool shouldUninstall;
        private bool isNewerThanInstaller;
        private bool canKeep;
        private bool shouldKeep;

        public VersionCheckBox(VisualStudioVersionInfo version, Version versionToInstall)
        {
            this.version = version;
            this.versionToInstall = versionToInstall;
        }

        public string VersionName => version.VersionName;

        /// <summary>
        /// The newer-than-installer notice takes priority. Next, a null or empty installed version
        /// reads as not installed. Otherwise the installed version string is appended to the
        /// "Current DotVVM version: " prefix.
        /// </summary>
        public string CurrentlyInstalledExtensionVersion => IsNewerThanInstaller ? "DotVVM version is newer than the installer version." :
            string.IsNullOrEmpty(version.CurrentlyInstalledExtensionVersion) ? "DotVVM not installed" : $"Current DotVVM version: {version.CurrentlyInstalledExtensionVersion}";

        public bool CanInstall
        {
            get => canInstall;
            set
            {
                canInstall = value;
                NotifyOfPropertyChange(nameof(CanInstall));
            }
        }

        public bool CanUpgrade
        {
            get => canUpgrade;
            set
            {
                canUpgrade = value;
                NotifyOfPropertyChange(nameof(CanUpgrade));
            }
        }

        public bool CanRepair
        {
            get => canRepair;
            set
            {
                canRepair = value;
                NotifyOfPropertyChange(nameof(CanRepair));
            }
        }

        public bool CanUninstall
        {
            get => canUninstall;
            set
            {
                canUninstall = value;
                NotifyOfPropertyChange(nameof(CanUninstall));
            }
        }

        public bool CanKeep
        {
            get => canKeep;
            set
            {
                canKeep = value;
                NotifyOfPropertyChange(nameof(CanKeep));
            }
        }

        public bool ShouldInstall
        {
            get => shouldInstall;
            set
            {
                shouldInstall = value;
                NotifyOfPropertyChange(nameof(ShouldInstall));
            }
        }

        public string InstallPath => version.InstallPath;
        public bool ShouldUpgrade
        {
            get => shouldUpgrade;
            set
            {
                shouldUpgrade = value;
                NotifyOfPropertyChange(nameof(ShouldUpgrade));
            }
        }

        public bool ShouldRepair
        {
            get => shouldRepair;
            set
            {
                shouldRepair = value;
                NotifyOfPropertyChange(nameof(ShouldRepair));
            }
        }

        public bool ShouldUninstall
        {
            get => shouldUninstall;
            set
            {
                shouldUninstall = value;
                NotifyOfPropertyChange(nameof(ShouldUninstall));
            }
        }

        public bool ShouldKeep
        {
            get => shouldKeep;
            set
            {
                shouldKeep = value;
                NotifyOfPropertyChange(nameof(ShouldKeep));
            }
        }

        public bool IsNewerThanInstaller
        {
            get => isNewerThanInstaller;
            set
            {
                isNewerThanInstaller = value;
                NotifyOfPropertyChange(nameof(IsNewerThanInstaller));
            }
        }

        /// <summary>
        /// Raised after any property whose name starts with "Should" changes, so listeners can
        /// recompute after each choice.
        /// </summary>
        public event Action CheckedValueChanged;

        /// <summary>
        /// Install, upgrade and repair all map to the install executor. Uninstall is checked only
        /// after them, so the install executor wins when several flags are set. With none of those
        /// four set, for example only ShouldKeep, the result is null.
        /// </summary>
        public ExecutorBase GetExecutor(IVisualStudioInstallationProvider visualStudioInstallationProvider)
        {
            if (ShouldInstall || ShouldUpgrade || ShouldRepair)
            {
                return visualStudioInstallationProvider.GetInstallExecutor(version, versionToInstall);
            }

            if (ShouldUninstall)
            {
                return visualStudioInstallationProvider.GetUninstallExecutor(version, versionToInstall);
            }

            return null;
        }

        /// <summary>
        /// Requirements apply only to install, upgrade or repair; uninstall, keep or no choice
        /// returns null. The provider's sequence is materialized into a list at call time.
        /// </summary>
        public InstalledProgramRequirementCollection GetRequirements(IVisualStudioInstallationProvider visualStudioInstallationProvider)
        {
            if (ShouldInstall || ShouldUpgrade || ShouldRepair)
            {
                return new InstalledProgramRequirementCollection
                {
                    VersionName = this.version.VersionName,
                    Requirements = visualStudioInstallationProvider.GetRequirements(version).ToList()
                };
            }

            return null;
        }

        /// <summary>
        /// Every setter routes through here. After the normal notification, a name with the
        /// "Should" prefix fires CheckedValueChanged, so setting ShouldKeep raises it while setting
        /// CanKeep or IsNewerThanInstaller does not.
        /// </summary>
        protected override void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            base.NotifyOfPropertyChange(propertyName);

            if (propertyName.StartsWith("Should"))
            {
                CheckedValueChanged?.Invoke();
            }
        }
    }
}
