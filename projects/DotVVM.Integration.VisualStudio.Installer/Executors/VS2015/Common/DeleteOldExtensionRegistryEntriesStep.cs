/*
 * Removes DotVVM registry entries for one Visual Studio version, and is used by both install and
 * uninstall. Each key is opened with ReturnNullIfNotExists and skipped when absent.
 * Extension-manager values go for both the free and the pro id. Packages, AutoLoadPackages,
 * InstalledProducts and Menus entries go for the pro id under both the profile key and the config
 * key. Finally a named subkey is deleted from the product group key. All matching ignores case.
 */
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using Microsoft.Win32;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Common
{
    public class DeleteOldExtensionRegistryEntriesStep : ExecutorStepBase<CommonState>
    {
        protected override async Task ExecuteCore()
        {
            // extension manager setting
            var extensionManagerKey = RegistryHelper.OpenExtensionManagerKey(State.VisualStudioVersion, RegistryKeyStrategy.ReturnNullIfNotExists);
            if (extensionManagerKey != null)
            {
                // Both ids are cleared, so values left by the free edition and by an earlier pro
                // install are removed.
                await RemoveExtensionManagerKeys(extensionManagerKey, State.FreeExtensionId);
                await RemoveExtensionManagerKeys(extensionManagerKey, State.ProExtensionId);
            }

            // visual studio setting
            var profileVisualStudioKey = RegistryHelper.OpenVisualStudioManagerKey(State.VisualStudioVersion, RegistryKeyStrategy.ReturnNullIfNotExists);
            if (profileVisualStudioKey != null)
            {
                // Configuration entries are matched on the pro id only.
                await RemoveConfigurationKeys(profileVisualStudioKey, State.ProExtensionId);
            }

            // The config key gets the same four removals as the profile key.
            var visualStudioConfigKey = RegistryHelper.OpenVisualStudioConfigManagerKey(State.VisualStudioVersion, RegistryKeyStrategy.ReturnNullIfNotExists);
            if (visualStudioConfigKey != null)
            {
                await RemoveConfigurationKeys(visualStudioConfigKey, State.ProExtensionId);
            }

            // This key is opened without the Visual Studio version, and only the subkey named by
            // PrironiaSubkeyName is deleted from it.
            var prironiaProductGroupKey = RegistryHelper.OpenPrironiaProductGroupKey(RegistryKeyStrategy.ReturnNullIfNotExists);
            if (prironiaProductGroupKey != null)
            {
                await RegistryHelper.DeleteRegistrySubKey(prironiaProductGroupKey, State.PrironiaSubkeyName);
            }
        }

        /// <summary>
        /// Clears the three value lists AddExtensionRegistryEntriesStep writes for an id: enabled,
        /// auto-update enrollment and type.
        /// </summary>
        private async Task RemoveExtensionManagerKeys(RegistryKey extensionManagerKey, string extensionId)
        {
            await RemoveExtensionManagerEnabledExtensions(extensionManagerKey, extensionId);
            await RemoveExtensionManagerExtensionAutoUpdateEnrollments(extensionManagerKey, extensionId);
            await RemoveExtensionManagerExtensionTypes(extensionManagerKey, extensionId);
        }

        /// <summary>
        /// Shared by the profile key and the config key. The InstalledProducts removal ignores
        /// extensionId.
        /// </summary>
        private static async Task RemoveConfigurationKeys(RegistryKey visualStudioConfigKey, string extensionId)
        {
            await RemoveConfigurationPackages(visualStudioConfigKey, extensionId);
            await RemoveConfigurationAutoLoadPackages(visualStudioConfigKey, extensionId);
            await RemoveConfigurationInstalledProducts(visualStudioConfigKey);
            await RemoveConfigurationMenus(visualStudioConfigKey, extensionId);
        }

        private static async Task RemoveExtensionManagerEnabledExtensions(RegistryKey extensionManagerKey, string extensionId)
        {
            // Opened writable because values are deleted from it. OpenSubKey returns null when the
            // subkey doesn't exist, and the removal is then skipped.
            var enabledExtensionsKey = extensionManagerKey.OpenSubKey(@"EnabledExtensions", writable: true);
            if (enabledExtensionsKey != null)
            {
                // Value names look like id,hive, so a case-insensitive prefix test on the id finds
                // every hive's entry. With id A, both A,H1 and a,H2 match. Any other name that
                // starts with the same text also matches.
                var registryValueNames = enabledExtensionsKey
                    .GetValueNames()
                    .Where(s => s.StartsWith(extensionId, System.StringComparison.OrdinalIgnoreCase));

                await RegistryHelper.DeleteRegistryValues(enabledExtensionsKey, registryValueNames);
            }
        }

        private static async Task RemoveExtensionManagerExtensionAutoUpdateEnrollments(RegistryKey extensionManagerKey, string extensionId)
        {
            var extensionAutoUpdateEnrollmentKey = extensionManagerKey.OpenSubKey(@"ExtensionAutoUpdateEnrollment", writable: true);
            if (extensionAutoUpdateEnrollmentKey != null)
            {
                var registryValueNames = extensionAutoUpdateEnrollmentKey
                    .GetValueNames()
                    .Where(s => s.StartsWith(extensionId, System.StringComparison.OrdinalIgnoreCase));

                await RegistryHelper.DeleteRegistryValues(extensionAutoUpdateEnrollmentKey, registryValueNames);
            }
        }

        private static async Task RemoveExtensionManagerExtensionTypes(RegistryKey extensionManagerKey, string extensionId)
        {
            var extensionTypesKey = extensionManagerKey.OpenSubKey(@"ExtensionTypes", writable: true);
            if (extensionTypesKey != null)
            {
                var registryValueNames = extensionTypesKey
                    .GetValueNames()
                    .Where(s => s.StartsWith(extensionId, System.StringComparison.OrdinalIgnoreCase));

                await RegistryHelper.DeleteRegistryValues(extensionTypesKey, registryValueNames);
            }
        }

        private static async Task RemoveConfigurationPackages(RegistryKey profileConfigurationKey, string extensionId)
        {
            var configurationPackagesKey = profileConfigurationKey.OpenSubKey(@"Packages", writable: true);
            if (configurationPackagesKey != null)
            {
                // The id is wrapped in braces before the substring test, which matches subkeys
                // named like Packages\{id}. Id A matches {A} or {a} but not a bare A.
                var registrySubKeysNamesToDelete = configurationPackagesKey
                    .GetSubKeyNames()
                    .Where(s => s.Contains($"{{{extensionId}}}", System.StringComparison.OrdinalIgnoreCase));

                await RegistryHelper.DeleteRegistrySubKeys(configurationPackagesKey, registrySubKeysNamesToDelete);
            }
        }

        private static async Task RemoveConfigurationAutoLoadPackages(RegistryKey profileConfigurationKey, string extensionId)
        {
            var configurationAutoLoadPackagesKey = profileConfigurationKey.OpenSubKey(@"AutoLoadPackages", writable: true);
            if (configurationAutoLoadPackagesKey != null)
            {
                // Applies the same braced-id test to the immediate subkey names of
                // AutoLoadPackages.
                var registrySubKeysNamesToDelete = configurationAutoLoadPackagesKey
                    .GetSubKeyNames()
                    .Where(s => s.Contains($"{{{extensionId}}}", System.StringComparison.OrdinalIgnoreCase));

                await RegistryHelper.DeleteRegistrySubKeys(configurationAutoLoadPackagesKey, registrySubKeysNamesToDelete);
            }
        }

        private static async Task RemoveConfigurationInstalledProducts(RegistryKey profileConfigurationKey)
        {
            var configurationInstalledProductsKey = profileConfigurationKey.OpenSubKey(@"InstalledProducts", writable: true);
            if (configurationInstalledProductsKey != null)
            {
                // Matches any product subkey whose name contains DotvvmPackage, whatever the
                // extension id.
                var registrySubKeysNamesToDelete = configurationInstalledProductsKey
                    .GetSubKeyNames()
                    .Where(s => s.Contains("DotvvmPackage", System.StringComparison.OrdinalIgnoreCase));

                await RegistryHelper.DeleteRegistrySubKeys(configurationInstalledProductsKey, registrySubKeysNamesToDelete);
            }
        }

        private static async Task RemoveConfigurationMenus(RegistryKey profileConfigurationKey, string extensionId)
        {
            var configurationMenusKey = profileConfigurationKey.OpenSubKey(@"Menus", writable: true);
            if (configurationMenusKey != null)
            {
                // Menus entries are values, not subkeys, so value names are filtered and then
                // removed with DeleteRegistryValues.
                var registrySubKeysNamesToDelete = configurationMenusKey
                    .GetValueNames()
                    .Where(s => s.Contains($"{{{extensionId}}}", System.StringComparison.OrdinalIgnoreCase));

                await RegistryHelper.DeleteRegistryValues(configurationMenusKey, registrySubKeysNamesToDelete);
            }
        }
    }
}
