/*
 * Checks whether a newer build of the extension is published and installs it. Menu command 5 runs
 * Execute, which asks each configured version endpoint in turn and compares the answer with the
 * running package version. If the answer is newer and the user agrees, it downloads the installer
 * zip into a temporary folder, extracts it and starts Installer.exe. SilentCheck follows the same
 * path but stays quiet about errors and up-to-date results, and offers a checkbox that turns off
 * automatic checks. Configuration and the status bar service come from MEF imports, with fallbacks
 * when composition has not run.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.IO.Compression;
using System.Windows;
using DotVVM.Integration.VisualStudio.Configuration;
using System.ComponentModel;
using DotvvmWeb.WebApi.Models;
using DotVVM.Integration.VisualStudio.API;
using DotVVM.Integration.VisualStudio.Dialogs;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.NotificationService;
using DotVVM.Integration.VisualStudio.InfoBarService;
using DotVVM.Integration.VisualStudio.Resources;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.Web.Editor.Host;
using System.Diagnostics;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.CommandsDeclaration
{
    public class CheckUpdatesCommandHandler 
    {

        public bool ShowFailureMessage { get; set; }
        private DTE2 dte;
        private OleMenuCommandService mcs;
        /// <summary>
        /// Created on the first TempFolder access and reused afterwards, so every download during
        /// this handler's lifetime goes to the same Download folder.
        /// </summary>
        private TemporaryEnvironment temporaryEnvironment;

        /// <summary>
        /// Filled by MEF. When the handler is built without composition, it stays null until
        /// DownloadAndStartInstaller calls SatisfyImportsOnce.
        /// </summary>
        [Import]
        private IdeStatusBarService IdeStatusBarService { get; set; }

        [Import]
        public IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; set; }
        
        
        /// <summary>
        /// Falls back to the static EnvironmentConfiguration.Instance when the provider import is
        /// missing or returns null.
        /// </summary>
        public IEnvironmentConfiguration Configuration => EnvironmentConfigurationProvider?.GetConfiguration()
                                                          ?? EnvironmentConfiguration.Instance;

        private string TempFolder
        {
            get
            {
                if (temporaryEnvironment == null)
                {
                    temporaryEnvironment = new TemporaryEnvironment();
                    temporaryEnvironment.CreateTempFolder("Download");

                }

                return temporaryEnvironment.GetTempFolder("Download");
            }
        }

        public void SetupCommands(DTE2 dte, OleMenuCommandService mcs)
        {
            this.dte = dte;
            this.mcs = mcs;
            var cmdId = new CommandID(PackageGuids.ButtonsGuid, 5);
            var menuCommand = new OleMenuCommand(Execute, cmdId);
            mcs.AddCommand(menuCommand);
        }

        public void Execute(object sender, EventArgs eventArgs)
        {
            // The returned task is not awaited, so the menu callback returns at once. Execute()
            // catches its own exceptions.
            Execute().ConfigureAwait(false);
        }

        public async Task Execute()
        {
            try
            {
                var newVersion = await GetNewVersion();
                // GetNewVersion returns this value when no endpoint answered, so the user is told
                // the check could not connect rather than that the extension is already the
                // latest.
                if (newVersion == "0.0.0.0")
                {
                    MessageDialog.Show(Texts.UpdateCouldNotConnect);
                    return;
                }
                if (IsNewerExtensionVersions(newVersion))
                {
                    var answeredYes = ShowNewVersionAvailableDialog();
                    if (answeredYes)
                    {
                        await DownloadAndStartInstaller();
                    }
                }
                else
                {
                    MessageDialog.Show(Texts.UpdateCheckAlreadyLatest);
                }
            }
            catch (Win32Exception)
            {
                // dont display error message to user
            }
            catch (Exception e)
            {
                // Any other failure, including a malformed version string or a failed download or
                // extraction, is shown as a connection failure and logged.
                MessageDialog.Show(Texts.UpdateCouldNotConnect);
                e.Log();
            }
        }

        /// <summary>
        /// Shows a modal dialog and returns true only when ShowDialog returns true; closing the
        /// window gives null, which counts as no. The callback receives checkbox changes while the
        /// dialog is open.
        /// </summary>
        public bool ShowNewVersionAvailableDialog(bool showDoNotAskCheckbox = false,
            Action<bool> checkboxValueChanged = null)
        {
            var messageBox = new MessageDialog()
            {
                Title = "DotVVM Visual Studio PRO Extension",
                Message = Texts.UpdateCheckNewVersionMessage,
                ShowCheckbox = showDoNotAskCheckbox,
            };

            if (checkboxValueChanged != null)
            {
                messageBox.DoNotAskCheckboxChanged += checkboxValueChanged;
            }

            var answeredYes = messageBox.ShowDialog() == true;
            return answeredYes;
        }

        /// <summary>
        /// Returns true when the installer could not be found after download, and false after
        /// launching it.
        /// </summary>
        public async Task<bool> DownloadAndStartInstaller()
        {
            try
            {
                if (IdeStatusBarService == null)
                {
                    // Imports are satisfied on demand when composition has not run. A failure is
                    // logged, and the download goes ahead without status bar progress.
                    WebEditor.CompositionService.SatisfyImportsOnce(this);
                }
            }
            catch (Exception e)
            {
                e.Log();
            }

            // A no-op updater with a zero range, so DownloadInstaller can report progress without
            // checking for a missing service.
            var statusbarUpdate = new IdeStatusBarService.UpdateProgressMessageInfo(() => Task.CompletedTask, a => Task.CompletedTask, 0, 0);
            if (IdeStatusBarService != null)
            {
                statusbarUpdate = await IdeStatusBarService.ShowProgressWithMessageAsync(
                    "Downloading DotVVM Installer...",
                    0, 100);
            }

            var saveFolder = await DownloadInstaller(statusbarUpdate);
            string exePath;
            // Searches only files directly in the extracted folder, using an ordinal,
            // case-sensitive suffix match. A missing folder or file shows the corrupted-installer
            // message.
            if (string.IsNullOrEmpty(saveFolder) || (exePath = Directory.GetFiles(saveFolder).FirstOrDefault(f => f.EndsWith("Installer.exe", StringComparison.Ordinal))) == null)
            {
                MessageDialog.ShowDialog(Texts.UpdateCheckInstallerCorrupted, Texts.MessageBoxCaption);
                return true;
            }

            // The installer is started without waiting for it to exit.
            Process.Start(new ProcessStartInfo(exePath){LoadUserProfile = true});
            return false;
        }


        public bool IsNewerExtensionVersions(string stringVersion)
        {
            var newVersion = new Version(stringVersion);
            var currentVersion = new Version(Common.VsPackagesConfiguration.Version);
            return currentVersion < newVersion;
        }

        public async Task<string> GetNewVersion()
        {
            var domains =
                this.Configuration.GetPersistent().ExtensionType.GetExtensionSpecificVersionApiUrl();
            string result = null;
            // Endpoints are tried in configured order, and the loop stops at the first one that
            // returns a version.
            for (int i = 0; i < domains.Count; i++)
            {
                result = await CallApiToGetNewVersionInfo(domains[i]);
                if (result != null) break;
            }

            if (result == null)
            {
                result = "0.0.0.0";
            }

            return result;
        }

        private async Task<string> CallApiToGetNewVersionInfo(string domain)
        {
            try
            {
                // Domain is set on the instance returned by GetInstance before each request. Any
                // exception, including one from a missing Version, is logged and turned into null
                // so the next endpoint is tried.
                var apiRequest = RestApiFacade<VersionReleasementInfo>.GetInstance();
                apiRequest.Domain = domain;

                var releasement = await apiRequest.PerformGetRequestAsync();
                return releasement.Version.ToString();
            }
            catch (Exception e)
            {
                e.Log();
                return null;
            }
        }

        public async Task<string> DownloadInstaller(IdeStatusBarService.UpdateProgressMessageInfo statusbarUpdater)
        {
            // The Download folder is wiped first so a previous zip or extracted installer cannot
            // clash with this run, since ExtractToDirectory fails when target files already exist.
            if (Directory.Exists(TempFolder))
            {
                Directory.Delete(TempFolder, true);
            }
            Directory.CreateDirectory(TempFolder);
            var zipPath = Path.Combine(TempFolder, "Installer.zip");
            var extractedZipPath = Path.Combine(TempFolder, "Installer");
            using (var client = new WebClient())
            {
                client.DownloadProgressChanged += (sender, args) =>
                {
                    // Progress updates are started without awaiting, so the status bar does not
                    // hold up the download. GetPercentage relates the received bytes to the total.
                    _ = statusbarUpdater.UpdateProcessAsync(statusbarUpdater.GetPercentage(args.BytesReceived, args.TotalBytesToReceive));
                };
                var urls = this.Configuration.GetApiConfig().GetDownloadInstallerUrls();

                // URLs are tried in order, and a failed attempt is ignored. If all attempts fail,
                // no zip exists and ExtractToDirectory throws to the caller.
                foreach (var url in urls)
                {

                    try
                    {
                        await client.DownloadFileTaskAsync(new Uri(url), zipPath);
                        break;
                    }
                    catch
                    {
                    }
                }

            }

            ZipFile.ExtractToDirectory(zipPath, extractedZipPath);
            return extractedZipPath;
        }

        /// <summary>
        /// Background variant: exceptions are only logged, and an up-to-date result shows nothing.
        /// Ticking the do-not-ask box sets AutoCheckNewVersion to false and saves it at once;
        /// unticking sets it back to true.
        /// </summary>
        public async Task SilentCheck()
        {
            try
            {
                var newVersion = await GetNewVersion();
                if (IsNewerExtensionVersions(newVersion))
                {
                    var answeredYes = ShowNewVersionAvailableDialog(showDoNotAskCheckbox: true, checkboxValueChanged: value =>
                    {
                        
                        this.Configuration.GetPersistent().AutoCheckNewVersion = !value;
                        this.Configuration.SavePersistentConfiguration();
                    });

                    if (answeredYes)
                    {
                        try
                        {
                            await DownloadAndStartInstaller();
                        }
                        catch (Exception e)
                        {
                            e.Log();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                e.Log();
            }
        }

        public class CheckUpdatesCommandArgs : EventArgs
        {
            public bool IsBackground { get; set; }
        }
    }
}
