/*
 * Registers the extracted pro extension in the registry for each profile hive. ExecuteCore first
 * writes enablement, auto-update and type values under the extension manager key. Then, for each
 * hive, it writes the same three values through the manager key and fills that hive's extension
 * path with install flags, folder path, product data, package data and an auto-load entry. The
 * three keys opened for writing use CreateIfNotExists, so missing keys are created rather than
 * skipped. Last, RemoveAnticVersionKey deletes two values from the integration key. It runs only
 * if every write before it succeeds, because a failing await ends the method early.
 */
using System.IO;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using Microsoft.Win32;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install
{
    public class AddExtensionRegistryEntriesStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            // Extension manager settings
            using (var extensionManagerKey = RegistryHelper.OpenExtensionManagerKey(State.VisualStudioVersion, RegistryKeyStrategy.CreateIfNotExists))
            {
                // Each hive gets its own value name: the extension id, a comma, then the hive.
                // With id A and hive H the names are EnabledExtensions\A,H and so on. The DWord 1
                // goes to the enabled and auto-update lists, and ProgramName goes to the type
                // list.
                foreach (var hive in RegistryHelper.RegistryProfileHives)
                {
                    var extensionRegistryPath = GetExtensionRegistryPath(State.ProExtensionId, hive);

                    await RegistryHelper.SetRegistryValue(extensionManagerKey, $@"EnabledExtensions\{State.ProExtensionId},{hive}", 1, RegistryValueKind.DWord);
                    await RegistryHelper.SetRegistryValue(extensionManagerKey, $@"ExtensionAutoUpdateEnrollment\{State.ProExtensionId},{hive}", 1, RegistryValueKind.DWord);
                    await RegistryHelper.SetRegistryValue(extensionManagerKey, $@"ExtensionTypes\{State.ProExtensionId},{hive}", State.ProgramName);
                }
            }

            foreach (var hive in RegistryHelper.RegistryProfileHives)
            {
                // Computed once per hive. It is the root for the Installed flags, Path,
                // InstalledProducts, Packages and AutoLoadPackages entries below, and it is also
                // passed as PackageRootDir to the Visual Studio key.
                var extensionRegistryPath = GetExtensionRegistryPath(State.ProExtensionId, hive);

                // Make the pro version show up in Tools > Extensions and Updates
                using (var key = RegistryHelper.OpenManagerKey(State.VisualStudioVersion, RegistryKeyStrategy.CreateIfNotExists))
                {
                    //HKEY_CURRENT_USER\Software\Microsoft\VisualStudio\14.0\ExtensionManager\EnabledExtensions add { 000D282F-737E-47C1-A17E-F1B525A8D952},{ HKCU }
                    await RegistryHelper.SetRegistryValue(key, $@"EnabledExtensions\{State.ProExtensionId},{hive}", 1, RegistryValueKind.DWord);
                    await RegistryHelper.SetRegistryValue(key, $@"ExtensionAutoUpdateEnrollment\{State.ProExtensionId},{hive}", 1, RegistryValueKind.DWord);
                    await RegistryHelper.SetRegistryValue(key, $@"ExtensionTypes\{State.ProExtensionId},{hive}", State.ProgramName);

                }

                // Configuration
                await RegistryHelper.SetRegistryValue(extensionRegistryPath, @"Installed", 1, value => !value.ToString().Equals("1"));
                await RegistryHelper.SetRegistryValue(extensionRegistryPath, @"InstalledByMsi", 1, value => !value.ToString().Equals("1"));
                // Path holds this hive's extension folder. Codebase further down appends the DLL
                // name to the same folder.
                await RegistryHelper.SetRegistryValue(extensionRegistryPath, @"Path", $@"{GetExtensionFullPath(hive)}");

                // Product
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\InstalledProducts\{State.ProgramName}", null, "#114");
                // Product entries live under a subkey named by ProgramName, and the #-prefixed
                // strings are stored as literal text.
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\InstalledProducts\{State.ProgramName}", @"LogoID", $@"#115");
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\InstalledProducts\{State.ProgramName}", @"PID", $@"#112");
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\InstalledProducts\{State.ProgramName}", @"ProductDetails", $@"#113");
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\InstalledProducts\{State.ProgramName}", @"UseInterface", 1);

                // Package
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\Packages\{{{State.ProExtensionId}}}", null, $@"{State.ProPackageName}");
                // The Packages subkey name wraps the id in braces. In an interpolated string {{
                // and }} are literal braces around {State.ProExtensionId}, so id A gives
                // Packages\{A}. $PackageFolder$ is plain text, not an interpolation, and is stored
                // exactly as written.
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\Packages\{{{State.ProExtensionId}}}", @"InprocServer32", $@"$PackageFolder$\{State.ProServerFileName}");
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\Packages\{{{State.ProExtensionId}}}", @"Class", $@"{State.ProPackageName}");
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\Packages\{{{State.ProExtensionId}}}", @"ID", 400, 1);
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\Packages\{{{State.ProExtensionId}}}", @"CompanyName", $@"{State.CompanyName}");
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\Packages\{{{State.ProExtensionId}}}", @"ProductName", $@"#110");
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\Packages\{{{State.ProExtensionId}}}", @"ProductVersion", $@"#111");
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\Packages\{{{State.ProExtensionId}}}", @"MinEdition", $@"{State.Edition}");
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\Packages\{{{State.ProExtensionId}}}", @"ProductID", $@"{State.ProDLLName}");
                // For example, folder F and ProDLLName D.dll give F\D.dll.
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\Packages\{{{State.ProExtensionId}}}", @"Codebase", $@"{GetExtensionFullPath(hive)}\{State.ProDLLName}");

                // AutoLoadPackages
                await RegistryHelper.SetRegistryValue($@"{extensionRegistryPath}\AutoLoadPackages\{{{State.EmptyGuid}}}\{State.ProExtensionId}", null, 0);

                // The key is opened from the Visual Studio version alone, not the hive, so these
                // writes repeat once per hive. Each pass gives PackageRootDir that hive's
                // extension path.
                using (var profileVisualStudioKey = RegistryHelper.OpenVisualStudioManagerKey(State.VisualStudioVersion, RegistryKeyStrategy.CreateIfNotExists))
                {
                    await RegistryHelper.SetRegistryValue(profileVisualStudioKey, @"Packages\.NETCore\General", "InstalledByNetCoreTemplates", true);
                    await RegistryHelper.SetRegistryValue(profileVisualStudioKey, @"Packages\Debugging\Engines\{9d059d3b-5820-49e5-b32d-92df0987aa94}", "ProviderType", 0);
                    await RegistryHelper.SetRegistryValue(profileVisualStudioKey, @"Packages\Microsoft.VisualStudio.Web.Host.GoToControllerAction", "PackageRootDir", $@"{extensionRegistryPath}");
                    await RegistryHelper.SetRegistryValue(profileVisualStudioKey, @"Projects\{80afebbc-45c7-494d-87e6-670d48d01b2f}", "AddItemUserInterface", 268435456, 4);
                    await RegistryHelper.SetRegistryValue(profileVisualStudioKey, @"Projects\{80afebbc-45c7-494d-87e6-670d48d01b2f}", "AddItemUserInterface", 268435456, 4);
                }
            }

            // Remove Antic Expiration Key
            await RemoveAnticVersionKey();
        }
        
        /// <summary>
        /// Opens the integration key only if it already exists, then deletes the
        /// LastAnticVerificationDate and LocalPacketId values from it.
        /// </summary>
        public async Task RemoveAnticVersionKey()
        {
            using (var profileVisualStudioKey = RegistryHelper.OpenIntegrationKey(State.VisualStudioVersion, RegistryKeyStrategy.ReturnNullIfNotExists))
            {
                // ReturnNullIfNotExists yields null for a missing key. Then there is nothing to
                // delete and the step ends without error.
                if (profileVisualStudioKey != null)
                {
                    await RegistryHelper.DeleteRegistryValues(profileVisualStudioKey,
                        new[] {"LastAnticVerificationDate", "LocalPacketId" });
                }
            }
        }
    }
}
