/*
 * Checks how the installer gets and unpacks the extension archive, using the shared TestServer to
 * answer and record HTTP requests. WebApiProvider reads the current version from the API. The
 * VS2017 steps run in order: try an offline archive, download it when missing, extract the .vsix,
 * then clean up. A VS2015 executor given an offline archive reaches the same result with no
 * request to the server. The class is in the shared InstallerCollection, so xUnit does not run it
 * in parallel with other tests of that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Data;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using DotVVM.Integration.VisualStudio.Installer.Providers;
using Xunit;
using VS2015 = DotVVM.Integration.VisualStudio.Installer.Executors.VS2015;
using VS2017 = DotVVM.Integration.VisualStudio.Installer.Executors.VS2017;

namespace DotVVM.Integration.VisualStudio.Installer.Tests
{
    /// <summary>
    /// Obtaining the extension archive: the version from the web API, an offline archive or a download, then extraction.
    /// </summary>
    [Collection(InstallerCollection.Name)]
    public class ArchiveTests
    {
        /// <summary>
        /// One server shared by the tests; Map sets the response for a path and Requests records
        /// each incoming request.
        /// </summary>
        private readonly TestServer server = TestEnvironment.Server;

        [Fact]
        public async Task WebApiProvider_GetsCurrentVersionFromTheConfiguredApi()
        {
            // The body is a JSON string with quotes, and the provider returns the text without
            // them.
            server.Map("/api/extension/CurrentVersion", 200, Encoding.UTF8.GetBytes("\"4.0.603\""));

            Assert.Equal("4.0.603", await new WebApiProvider().GetCurrentVersion());
            // The version request carries type=3 in its query.
            Assert.Contains(server.Requests, r => r.AbsolutePath == "/api/extension/CurrentVersion" && r.Query == "?type=3");

            // A failing API reaches the caller as a WebException (the wizard's "check your Internet connection" message).
            server.Map("/api/extension/CurrentVersion", 500, new byte[0]);
            // With status 500, the call throws WebException to the caller.
            await Assert.ThrowsAsync<WebException>(() => new WebApiProvider().GetCurrentVersion());
        }

        [Fact]
        public async Task Vs2017_DownloadsTheArchiveAndExtractsTheVsix()
        {
            server.Map("/api/extension/DownloadExtension", 200, TestEnvironment.ExtensionArchive("4.0.603"));
            // The archive path is in a new empty folder, so no offline archive exists yet;
            // progress reports go to a no-op callback.
            var state = new InstallState
            {
                ExtensionArchivePath = Path.Combine(TestEnvironment.NewFolder(), "Archive.VS2017.zip"),
                SetProgress = (percent, progress) => { }
            };

            await new VS2017.Install.TryGetOfflineArchiveStep().Execute(state);
            // No file at the archive path, so the offline step leaves the archive not ready.
            Assert.False(state.IsExtensionArchiveReady);

            await new VS2017.Install.DownloadArchiveStep().Execute(state);
            Assert.True(state.IsExtensionArchiveReady);
            // The download request names vsVersion=15 for VS2017, along with type=3.
            Assert.Contains(server.Requests, r => r.AbsolutePath == "/api/extension/DownloadExtension" && r.Query == "?type=3&vsVersion=15");

            await new VS2017.Install.ExtractArchiveStep().Execute(state);
            // Extraction finds DotVVM.vsix inside the downloaded archive.
            Assert.Equal("DotVVM.vsix", Path.GetFileName(state.VsixPath));
            Assert.True(File.Exists(state.VsixPath));

            await new VS2017.Install.CleanupStep().Execute(state);
            // Cleanup removes the folder the archive was extracted to.
            Assert.False(Directory.Exists(state.ExtractedArchivePath));
        }

        [Fact]
        public async Task Vs2015_UsesTheOfflineArchiveInsteadOfDownloading()
        {
            var folder = TestEnvironment.NewFolder();
            // Version "14.0" yields the VS2015 executor, hence the cast.
            var executor = (VS2015.InstallationExecutor)new VS2015InstallationProvider()
                .GetInstallExecutor(new VisualStudioVersionInfo { Version = "14.0", InstallPath = folder }, new Version(4, 0, 603));
            var state = executor.State;
            // By default the archive is expected beside the installer, named Archive.VS2015.zip.
            Assert.Equal(Path.Combine(PathsHelper.GetInstallerDirectory(), "Archive.VS2015.zip"), state.ExtensionArchivePath);

            // Tests write only under temp, so the offline archive lies in a temp folder instead of beside the installer.
            state.ExtensionArchivePath = Path.Combine(folder, "Archive.VS2015.zip");
            File.WriteAllBytes(state.ExtensionArchivePath, TestEnvironment.ExtensionArchive("4.0.603"));
            state.SetProgress = (percent, progress) => { };
            // Snapshot of the recorded requests, to prove below that none were made.
            var requestsBefore = server.Requests.Count;

            await new VS2015.Install.TryGetOfflineArchiveStep().Execute(state);
            await new VS2015.Install.DownloadArchiveStep().Execute(state);
            await new VS2015.Install.ExtractArchiveStep().Execute(state);

            // The count is unchanged, so with the archive already present the download step made
            // no request.
            Assert.Equal(requestsBefore, server.Requests.Count);
            Assert.True(state.IsExtensionArchiveReady);
            Assert.Equal("DotVVM.vsix", Path.GetFileName(state.VsixPath));
            await new VS2015.Install.CleanupStep().Execute(state);
        }
    }
}
