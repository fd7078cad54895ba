/*
 * Runs the installer's VS2015 and VS2017 steps against a real file system and Mono's file-backed
 * registry, both rooted in the temp folder that TestEnvironment sets up. Each test builds an
 * InstallState or UninstallState, runs the steps in a fixed order and checks the files and
 * registry entries left behind. The install test passes an archive written to disk through
 * extraction, copying into the profile and registration. The uninstall tests seed DotVVM entries
 * next to unrelated ones, so the assertions show that only DotVVM's go. The tests share
 * process-wide folders and registry keys, which is why the collection turns off parallel runs.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using Microsoft.Win32;
using Xunit;
using VS2015 = DotVVM.Integration.VisualStudio.Installer.Executors.VS2015;
using VS2017 = DotVVM.Integration.VisualStudio.Installer.Executors.VS2017;

namespace DotVVM.Integration.VisualStudio.Installer.Tests
{
    /// <summary>
    /// The steps that put the extension into a Visual Studio profile and its registry, and take it out again
    /// (the registry is Mono's file-backed one, in the temp folder).
    /// </summary>
    [Collection(InstallerCollection.Name)]
    public class ExtensionFolderAndRegistryTests
    {
        /// <summary>
        /// Registry entries use this id in two shapes: as the first half of "id,version" value
        /// names under ExtensionManager, and wrapped in braces as a subkey or value name under the
        /// _Config key.
        /// </summary>
        private const string ProExtensionId = "1B39C66B-16E9-4B17-A90D-841357CC282C";
        /// <summary>
        /// The HKEY_CURRENT_USER key for Visual Studio version 14.0; the uninstall test also seeds
        /// its "_Config" sibling.
        /// </summary>
        private const string VisualStudioKey = @"SOFTWARE\Microsoft\VisualStudio\14.0";

        /// <summary>
        /// Reading TestEnvironment.Root runs its static constructor, which redirects AppData,
        /// LocalAppData and both registry stores to the temp folder; this has to happen before the
        /// first registry access, because Mono fixes its user store at that point.
        /// </summary>
        public ExtensionFolderAndRegistryTests()
        {
            Assert.NotNull(TestEnvironment.Root);
        }

        [Fact]
        public async Task Vs2015_InstallsTheVsixIntoTheUserProfileAndRegistersItWithTheExtensionManager()
        {
            // SetProgress gets an empty callback so that any progress reports go nowhere, and the
            // archive sits in a fresh folder so it cannot clash with files from other tests.
            var state = new InstallState
            {
                VisualStudioVersion = "14.0",
                ExtensionVersionToInstall = "4.0.603",
                ProExtensionId = ProExtensionId,
                ExtensionArchivePath = Path.Combine(TestEnvironment.NewFolder(), "Archive.VS2015.zip"),
                SetProgress = (percent, progress) => { }
            };
            // The archive is a zip that holds DotVVM.vsix and a readme; the manifest inside the
            // vsix carries 4.0.603, matching ExtensionVersionToInstall and the "id,4.0.603" value
            // names asserted below.
            File.WriteAllBytes(state.ExtensionArchivePath, TestEnvironment.ExtensionArchive("4.0.603"));

            // The steps share state: the registry value asserted below must equal
            // state.ExtensionInstallDirectory, so registration depends on the directory the
            // earlier steps settle on.
            await new VS2015.Install.ExtractArchiveStep().Execute(state);
            await new VS2015.Install.InstallExtensionToUserProfileStep().Execute(state);
            await new VS2015.Install.AddExtensionRegistryEntriesStep().Execute(state);

            // The extension goes to the fixed DotVVM folder for 14.0. Both files come from inside
            // the vsix, which shows the nested package was unpacked and not only the outer zip.
            Assert.Equal(PathsHelper.GetStaticDotvvmExtensionDirectory("14.0"), state.ExtensionInstallDirectory);
            Assert.True(File.Exists(Path.Combine(state.ExtensionInstallDirectory, "DotVVM.Integration.VisualStudio.dll")));
            Assert.True(File.Exists(Path.Combine(state.ExtensionInstallDirectory, "extension.vsixmanifest")));
            // For example, the value name is "1B39C66B-16E9-4B17-A90D-841357CC282C,4.0.603": under
            // EnabledExtensions it maps to the install folder, under ExtensionTypes to "Tool".
            using (var extensionManager = Registry.CurrentUser.OpenSubKey(VisualStudioKey + @"\ExtensionManager"))
            {
                Assert.Equal(state.ExtensionInstallDirectory, extensionManager.OpenSubKey("EnabledExtensions").GetValue(ProExtensionId + ",4.0.603"));
                Assert.Equal("Tool", extensionManager.OpenSubKey("ExtensionTypes").GetValue(ProExtensionId + ",4.0.603"));
            }
        }

        [Fact]
        public async Task Vs2015_UninstallRemovesOnlyTheExtensionsFilesRegistryEntriesAndCache()
        {
            // A DotVVM folder and an unrelated "Other" folder sit side by side, with a
            // ComponentModelCache file next to them. This lets the assertions tell removal of the
            // extension apart from wiping the whole profile.
            var extensions = PathsHelper.GetVsProfileExtensionsFolderPath("14.0");
            CreateFile(Path.Combine(extensions, "DotVVM", "DotVVM.Integration.VisualStudio.dll"));
            CreateFile(Path.Combine(extensions, "Other", "Other.Extension.dll"));
            var cache = Path.Combine(PathsHelper.GetVsProfileFolder("14.0"), "ComponentModelCache");
            CreateFile(Path.Combine(cache, "cache.bin"));

            using (var root = Registry.CurrentUser.CreateSubKey(VisualStudioKey))
            using (var config = Registry.CurrentUser.CreateSubKey(VisualStudioKey + "_Config"))
            {
                // Each of the three ExtensionManager subkeys gets three values: one under the pro
                // id, one whose name starts with DotVVM.VS2015Extension.Free, and an unrelated
                // one. Only the unrelated value must survive.
                foreach (var name in new[] { "EnabledExtensions", "ExtensionTypes", "ExtensionAutoUpdateEnrollment" })
                {
                    var key = root.CreateSubKey(@"ExtensionManager\" + name);
                    key.SetValue(ProExtensionId + ",4.0.603", "x");
                    key.SetValue("DotVVM.VS2015Extension.Free..ff9401c7-99da-4a9c-9800-1ffdcd4f13b3,1.0", "x");
                    key.SetValue("Other.Extension,1.0", "x");
                }
                // In _Config, Packages holds the braced pro id and an unrelated GUID,
                // InstalledProducts holds DotvvmPackage, and Menus holds values with the same two
                // GUID names.
                config.CreateSubKey($@"Packages\{{{ProExtensionId}}}");
                config.CreateSubKey(@"Packages\{00000000-0000-0000-0000-000000000001}");
                config.CreateSubKey(@"InstalledProducts\DotvvmPackage");
                var menus = config.CreateSubKey("Menus");
                menus.SetValue($"{{{ProExtensionId}}}", ", 1000, 1");
                menus.SetValue("{00000000-0000-0000-0000-000000000001}", ", 1000, 1");
            }
            // Close releases the returned key right away; the test only needs the key to exist, so
            // that the last assertion can show the uninstall deletes it while its parent stays.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\{823EC690-08F4-4E82-B2A9-01399B8DE0CE}\{4CBF072E-5204-40A3-A265-DBB5121E0BF5}").Close();

            // The extensions folder is handed over explicitly, and ProExtensionId gives the
            // registry step the names it should delete.
            var state = new UninstallState { VisualStudioVersion = "14.0", VisualStudioProfileExtensionsFolders = new[] { extensions }, ProExtensionId = ProExtensionId };
            await new VS2015.Common.DeleteOldExtensionFilesStep().Execute(state);
            await new VS2015.Common.DeleteOldExtensionRegistryEntriesStep().Execute(state);
            await new VS2015.Common.DeleteComponentModelCacheStep().Execute(state);

            // The DotVVM folder and the entire cache directory must be gone, while the sibling
            // "Other" folder stays.
            Assert.False(Directory.Exists(Path.Combine(extensions, "DotVVM")));
            Assert.True(Directory.Exists(Path.Combine(extensions, "Other")));
            Assert.False(Directory.Exists(cache));
            using (var root = Registry.CurrentUser.OpenSubKey(VisualStudioKey))
            using (var config = Registry.CurrentUser.OpenSubKey(VisualStudioKey + "_Config"))
            {
                // Exactly one remaining name in each subkey proves that both DotVVM value names
                // were deleted and the unrelated one kept.
                foreach (var name in new[] { "EnabledExtensions", "ExtensionTypes", "ExtensionAutoUpdateEnrollment" })
                    Assert.Equal(new[] { "Other.Extension,1.0" }, root.OpenSubKey(@"ExtensionManager\" + name).GetValueNames());
                Assert.Equal(new[] { "{00000000-0000-0000-0000-000000000001}" }, config.OpenSubKey("Packages").GetSubKeyNames());
                Assert.Empty(config.OpenSubKey("InstalledProducts").GetSubKeyNames());
                Assert.Equal(new[] { "{00000000-0000-0000-0000-000000000001}" }, config.OpenSubKey("Menus").GetValueNames());
            }
            // OpenSubKey returns null for a missing key, so this check also requires the parent
            // key to still exist; an empty list means only its GUID subkey was removed.
            Assert.Empty(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\{823EC690-08F4-4E82-B2A9-01399B8DE0CE}").GetSubKeyNames());
        }

        [Fact]
        public async Task Vs2017_RemovesEveryDotvvmExtensionFolderAndNothingElse()
        {
            // The two DotVVM folders have arbitrary names and are recognised only by the VS2017
            // dll inside them, not by their folder names.
            var extensions = TestEnvironment.NewFolder();
            CreateFile(Path.Combine(extensions, "abc1", "DotVVM.Integration.VisualStudio.VS2017.dll"));
            CreateFile(Path.Combine(extensions, "abc2", "DotVVM.Integration.VisualStudio.VS2017.dll"));
            CreateFile(Path.Combine(extensions, "other", "Other.Extension.dll"));

            await new VS2017.Common.RemoveDotvvmExtensionDirectoriesStep().Execute(new UninstallState { VisualStudioProfileExtensionsFolders = new[] { extensions } });

            // Only folder names are compared, so "other" must be the sole directory left.
            Assert.Equal(new[] { "other" }, Directory.GetDirectories(extensions).Select(Path.GetFileName));
        }

        /// <summary>
        /// The parent folders are created first, because File.WriteAllText fails when the directory
        /// is missing.
        /// </summary>
        private static void CreateFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "x");
        }
    }
}
