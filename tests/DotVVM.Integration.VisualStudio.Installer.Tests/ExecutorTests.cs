/*
 * Runs the installer's executors end to end. A VS2017 executor whose archive has no .vsix must
 * stop at extraction, throw, and log the failing step. The common installation executor copies the
 * installer's files into the latest-downloaded-installer folder, skipping the archive and the
 * .vsix. It then registers an uninstall entry under HKEY_CURRENT_USER. The uninstallation executor
 * removes that entry and the profile folder and can run twice. These tests touch the current
 * user's registry and environment paths, and share InstallerCollection with the other installer
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Installer.Executors;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Logging;
using Microsoft.Win32;
using Xunit;
using VS2017 = DotVVM.Integration.VisualStudio.Installer.Executors.VS2017;

namespace DotVVM.Integration.VisualStudio.Installer.Tests
{
    /// <summary>
    /// The executors run their steps in order; the common ones register and remove the uninstaller.
    /// </summary>
    [Collection(InstallerCollection.Name)]
    public class ExecutorTests
    {
        /// <summary>
        /// The uninstall registry subkey the executors create and delete; the tests open it under
        /// HKEY_CURRENT_USER.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{4753C26E-6950-4C06-BF4D-C4A52740D924}";

        private readonly TestServer server = TestEnvironment.Server;

        [Fact]
        public async Task Vs2017Executor_StopsAtTheFailingStepAndReportsItsError()
        {
            var folder = TestEnvironment.NewFolder();
            var archive = Path.Combine(folder, "Archive.VS2017.zip");
            // A valid zip holding only readme.txt, so extraction finds no .vsix.
            File.WriteAllBytes(archive, TestEnvironment.Zip(("readme.txt", Encoding.UTF8.GetBytes("no vsix here"))));
            var executor = new VS2017.InstallationExecutor
            {
                State = new InstallState { ExtensionArchivePath = archive, VisualStudioInstallPath = folder, CurrentlyInstalledVersion = "1.0" }
            };
            var progress = new List<InstallationProgress>();
            // Records only the stage of each progress report.
            executor.ProgressChanged += (percent, stage) => progress.Add(stage);
            var requestsBefore = server.Requests.Count;

            // The extraction failure surfaces from Execute as InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => executor.Execute());

            // The offline archive was taken, extraction found no .vsix, and no later step (VSIXInstaller) ran.
            Assert.Equal(new[] { InstallationProgress.Downloading, InstallationProgress.Downloaded }, progress.ToArray());
            // No request was made, because the offline archive already existed.
            Assert.Equal(requestsBefore, server.Requests.Count);
            // The log names the failing step's type.
            Assert.Contains($"Step {typeof(VS2017.Install.ExtractArchiveStep)} failed.", File.ReadAllText(Diagnostics.LogFilePath));
        }

        [Fact]
        public async Task CommonInstallationExecutor_CopiesTheInstallerAndRegistersItForUninstallation()
        {
            var progress = new List<(double, InstallationProgress)>();
            var executor = CreateInstallationExecutor();
            executor.ProgressChanged += (percent, stage) => progress.Add((percent, stage));

            await executor.Execute();

            var copyFolder = EnvironmentConfiguration.Instance.GetPaths().LatestDownloadedInstallerFolder;
            var copied = Directory.GetFiles(copyFolder).Select(Path.GetFileName).ToList();
            Assert.Contains("Installer.exe", copied);
            Assert.Contains("Installer.dll", copied);
            // Only the installer's own files are copied; the archive and the .vsix are left out.
            Assert.DoesNotContain("Archive.VS2017.zip", copied);
            Assert.DoesNotContain("DotVVM.vsix", copied);

            // The expected executable name comes from the process's entry assembly, not from the
            // Installer.exe written to the folder.
            var backupExe = Path.Combine(copyFolder, Path.GetFileName(Assembly.GetEntryAssembly().Location));
            using (var key = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                // The uninstall command quotes the copied executable's path and adds the
                // -uninstall switch.
                Assert.Equal($"\"{backupExe}\" -uninstall", key.GetValue("UninstallString"));
                Assert.Equal(backupExe, key.GetValue("DisplayIcon"));
            }
            // Exactly two reports: Finishing at 0 percent and Done at 100.
            Assert.Equal(new[] { (0d, InstallationProgress.Finishing), (100d, InstallationProgress.Done) }, progress.ToArray());
        }

        [Fact]
        public async Task CommonUninstallationExecutor_RemovesTheUninstallEntryAndTheProfile()
        {
            // Installs first, so the uninstall entry and profile folder exist before uninstalling.
            await CreateInstallationExecutor().Execute();
            var profile = EnvironmentConfiguration.Instance.GetPaths().ProfileDataPath;
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(UninstallKey));
            Assert.True(Directory.Exists(profile));

            await new UninstallationExecutor { State = new UninstallState() }.Execute();

            Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
            Assert.False(Directory.Exists(profile));
            // Running it again finds nothing to remove and does not fail.
            await new UninstallationExecutor { State = new UninstallState() }.Execute();
        }

        [Fact]
        public async Task CommonInstallationExecutor_ReplacesALongerOldCopyOfTheInstaller()
        {
            var copyFolder = EnvironmentConfiguration.Instance.GetPaths().LatestDownloadedInstallerFolder;
            Directory.CreateDirectory(copyFolder);
            // The old text has 33 characters and the new content "Installer.dll" has 13. Reading
            // back exactly 13 characters shows the file was replaced whole, with no 20-character
            // tail of the old text left over.
            File.WriteAllText(Path.Combine(copyFolder, "Installer.dll"), "an older and longer Installer.dll");

            await CreateInstallationExecutor().Execute();

            Assert.Equal("Installer.dll", File.ReadAllText(Path.Combine(copyFolder, "Installer.dll")));
        }

        /// <summary>
        /// Builds an installer folder in which each file contains its own name, so copied files can
        /// be identified by content.
        /// </summary>
        private static InstallationExecutor CreateInstallationExecutor()
        {
            var installerFolder = TestEnvironment.NewFolder();
            foreach (var file in new[] { "Installer.exe", "Installer.dll", "Archive.VS2017.zip", "DotVVM.vsix" })
                File.WriteAllText(Path.Combine(installerFolder, file), file);
            return new InstallationExecutor { State = new InstallState { InstallerDirectory = installerFolder } };
        }
    }
}
