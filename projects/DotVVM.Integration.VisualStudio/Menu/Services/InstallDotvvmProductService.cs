/*
 * Installs a DotVVM add-on into the current project, either one of three Bootstrap flavors or the
 * Business Pack, and then edits the DotVVM startup code to register it. Each public entry point
 * returns at once and does its work through the threading service. It opens a Visual Studio wait
 * dialog and hands the NuGet service three things: the package list, any client-side library
 * packages, and a callback that edits the startup. Finally it closes the dialog and calls the
 * caller's refresh delegate. The three Bootstrap helpers differ only in the package, configure
 * method name, arguments and namespace they pass.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Libman;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.Services;
using DotVVM.Integration.VisualStudio.VSShared.Menu.Dialogs;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.Menu.Services
{
    /// <summary>
    /// Exported through MEF and built by the importing constructor, which takes all three services.
    /// </summary>
    [Export]
    public class InstallDotvvmProductService
    {
        private readonly ManageDotvvmService manageDotvvmService;
        private readonly NugetService nugetService;
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public InstallDotvvmProductService(ManageDotvvmService manageDotvvmService, NugetService nugetService, IThreadingService threadingService)
        {
            this.manageDotvvmService = manageDotvvmService;
            this.nugetService = nugetService;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Namespace lists handed to AddConfigureCallToDotvvmStartup for each Bootstrap flavor; the
        /// Bootstrap 5 value does not share the other two's prefix.
        /// </summary>
        private const string DotvvmFrameworkControlsBootstrapNamespace = "DotVVM.Framework.Controls.Bootstrap";
        private const string DotvvmFrameworkControlsBootstrap4Namespace = "DotVVM.Framework.Controls.Bootstrap4";
        private const string DotvvmFrameworkControlsBootstrap5Namespace = "DotVVM.Bootstrap5";

        /// <summary>
        /// Used both as the wait dialog message and as the operation title passed to the NuGet
        /// install.
        /// </summary>
        private const string AddBootstrapOperationTitle = "Adding Bootstrap for DotVVM to your project...";
        private const string AddBusinessPackOperationTitle = "Adding DotVVM Business Pack to your project...";

        /// <summary>
        /// selectedBootstrapIndex 1, 2 and 3 pick Bootstrap 3, 4 and 5. Any other value, such as 0,
        /// installs nothing, yet the dialog is still shown and closed and refresh still runs.
        /// </summary>
        public void InstallBootstrap(string dotvvmVersion, int selectedBootstrapIndex, bool isCore, Func<Task> refresh) =>
            threadingService.RunNonBlocking(async () =>
            {
                var dialog = await CreateWaitDialogAsync();
                // Arguments in order: caption, message, no progress text, no animation, no
                // status-bar text, zero delay before showing, not cancelable, marquee progress.
                dialog.StartWaitDialog("DotVVM", AddBootstrapOperationTitle, "", null, "", 0, false, true);
                try
                {
                    switch (selectedBootstrapIndex)
                    {
                        case 1:
                            await OnBootstrapThreeInstallClickedAsync(dotvvmVersion, dialog, isCore, refresh);
                            break;
                        case 2:
                            await OnBootstrapFourInstallClickedAsync(dotvvmVersion, dialog, isCore, refresh);
                            break;
                        case 3:
                            await OnBootstrapFiveInstallClickedAsync(dotvvmVersion, dialog, isCore, refresh);
                            break;
                    }
                }
                finally
                {
                    // Runs whether the install succeeded or threw, so the dialog is always closed.
                    // Refresh runs here even if the install callback already called it.
                    dialog.EndWaitDialog(out _);
                    await refresh();
                }
            });

        private async Task OnBootstrapThreeInstallClickedAsync(string dotvvmVersion, IVsThreadedWaitDialog2 dialog, bool isCore, Func<Task> refresh)
        {
            // Core projects get the LibraryManager build package plus Bootstrap and jQuery as
            // libman packages. Other projects get the Bootstrap NuGet package and null for the
            // libman list.
            await nugetService.InstallNugetPackagesAsync(
                isCore
                    ? new[]
                        {
                            NugetPackage.DotvvmVersionDictionary[dotvvmVersion].GetDotvvmBootstrapPackage(),
                            NugetPackage.MicrosoftWebLibraryManagerBuild
                        }
                    : new[]
                    {
                        NugetPackage.DotvvmVersionDictionary[dotvvmVersion].GetDotvvmBootstrapPackage(),
                        NugetPackage.Bootstrap
                    },
                isCore ? new[] { LibmanPackage.Bootstrap, LibmanPackage.jQuery } : null,
                async () =>
                {
                    // The options expression is passed as literal C# source text. On Core it
                    // points at the ~/lib paths that the libman packages fill; elsewhere it uses
                    // the default settings.
                    manageDotvvmService.AddConfigureCallToDotvvmStartup("AddBootstrapConfiguration",
                        isCore
                            ? new[]
                            {
                                @"new DotvvmBootstrapOptions
            {
                BootstrapCssUrl = ""~/lib/bootstrap/css/bootstrap.min.css"",
                BootstrapJsUrl = ""~/lib/bootstrap/js/bootstrap.min.js"",
                JQueryUrl = ""~/lib/jquery/jquery.min.js""
            }"
                            }
                            : new[]
                            {
                                "DotvvmBootstrapOptions.CreateDefaultSettings()"
                            }, new[] { DotvvmFrameworkControlsBootstrapNamespace });
                    // The callback refreshes after editing the startup, and the finally block in
                    // InstallBootstrap refreshes again.
                    await refresh();
                },
                dialog,
                AddBootstrapOperationTitle);
        }

        private async Task OnBootstrapFourInstallClickedAsync(string dotvvmVersion, IVsThreadedWaitDialog2 dialog, bool isCore, Func<Task> refresh)
        {
            // Bootstrap 4 ignores isCore: one package, no libman packages, and always the
            // default-settings argument.
            await nugetService.InstallNugetPackagesAsync(
                new[]
                {
                    NugetPackage.DotvvmVersionDictionary[dotvvmVersion].GetDotvvmBootstrapFourPackage(),
                },
                null,
                async () =>
                {
                    manageDotvvmService.AddConfigureCallToDotvvmStartup("AddBootstrap4Configuration",
                        new[]
                        {
                            "DotvvmBootstrapOptions.CreateDefaultSettings()"
                        }, new[] { DotvvmFrameworkControlsBootstrap4Namespace });
                    await refresh();
                },
                dialog,
                AddBootstrapOperationTitle);
        }

        private async Task OnBootstrapFiveInstallClickedAsync(string dotvvmVersion, IVsThreadedWaitDialog2 dialog, bool isCore, Func<Task> refresh)
        {
            await nugetService.InstallNugetPackagesAsync(
                new[]
                {
                    NugetPackage.DotvvmVersionDictionary[dotvvmVersion].GetDotvvmBootstrapFivePackage(),
                },
                null,
                async () =>
                {
                    // The Bootstrap 5 configure call takes no arguments, hence the empty array;
                    // only the namespace is registered.
                    manageDotvvmService.AddConfigureCallToDotvvmStartup("AddBootstrap5Configuration",
                        new string[0], new[] { DotvvmFrameworkControlsBootstrap5Namespace });
                    await refresh();
                },
                dialog,
                AddBootstrapOperationTitle);
        }

        public void InstallBusinessPack(string dotvvmVersion, Func<Task> refresh) =>
            threadingService.RunNonBlocking(async () =>
            {
                var dialog = await CreateWaitDialogAsync();
                dialog.StartWaitDialog("DotVVM", AddBusinessPackOperationTitle, "", null, "", 0, false, true);
                try
                {
                    // Business Pack needs only its package and an AddBusinessPack options call.
                    // Unlike the Bootstrap paths, it passes null instead of the dialog to the
                    // install.
                    await nugetService.InstallNugetPackagesAsync(new[]
                        {
                            NugetPackage.DotvvmVersionDictionary[dotvvmVersion].GetDotvvmBusinessPackPackage()
                        },
                        null,
                        async () =>
                        {
                            manageDotvvmService.AddOptionsCallToDotvvmStartup("AddBusinessPack");
                            await refresh();
                        }, null, AddBusinessPackOperationTitle);
                }
                finally
                {
                    dialog.EndWaitDialog(out _);
                    await refresh();
                }
            });

        private async Task<IVsThreadedWaitDialog2> CreateWaitDialogAsync()
        {
            // The factory comes from the global async service provider; f is null if the service
            // is unavailable.
            var f = (IVsThreadedWaitDialogFactory)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsThreadedWaitDialogFactory));
            IVsThreadedWaitDialog2 d = null;
            // The dialog is returned only when the factory exists and CreateInstance returns 0
            // (S_OK); otherwise the result is null.
            return f?.CreateInstance(out d) == 0 ? d : null;
        }
    }
}
