/*
 * Adds Bootstrap or the DotVVM Business Pack to a project from a menu command. Each public entry
 * point starts a non-blocking task, opens a Visual Studio wait dialog, and asks the NuGet service
 * to install packages, plus libman client libraries for Core Bootstrap 3. It passes a callback
 * that edits the DotVVM startup class and awaits the caller's refresh delegate. The refresh
 * delegate is awaited again after the dialog closes, on both success and failure. The three
 * injected services are set once by MEF and shared by every call.
 */
namespace DotVVM.Integration.VisualStudio.Menu.Services
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using DotVVM.Integration.VisualStudio.DotvvmWizard.Libman;
    using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
    using DotVVM.Integration.VisualStudio.ProjectSystem;
    using DotVVM.Integration.VisualStudio.Services;
    using DotVVM.Integration.VisualStudio.VSShared.Menu.Dialogs;
    using System.ComponentModel.Composition;

    [Export]
    public class InstallDotvvmProductService
    {
        /// <summary>
        /// Namespaces passed along with the configure call, so Bootstrap 3 and Bootstrap 4 controls
        /// are registered from different namespaces.
        /// </summary>
        private const string DotvvmFrameworkControlsBootstrapNamespace = "DotVVM.Framework.Controls.Bootstrap";
        private const string DotvvmFrameworkControlsBootstrap4Namespace = "DotVVM.Framework.Controls.Bootstrap4";
        /// <summary>
        /// Each title is used both as the wait dialog message and as the operation title given to
        /// the NuGet service.
        /// </summary>
        private const string AddBootstrapOperationTitle = "Adding Bootstrap for DotVVM to your project...";
        private const string AddBusinessPackOperationTitle = "Adding DotVVM Business pack to your project...";
        private readonly ManageDotvvmService manageDotvvmService;
        private readonly NugetService nugetService;
        private readonly IThreadingService threadingService;

        /// <summary>
        /// MEF builds the exported instance through this constructor, supplying the three services.
        /// </summary>
        [ImportingConstructor]
        public InstallDotvvmProductService(ManageDotvvmService manageDotvvmService, NugetService nugetService, IThreadingService threadingService)
        {
            this.manageDotvvmService = manageDotvvmService;
            this.nugetService = nugetService;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// A selectedBootstrapIndex of 1 installs Bootstrap 3 and 2 installs Bootstrap 4. Any other
        /// value installs nothing, but the dialog still opens and closes and refresh still runs.
        /// </summary>
        public void InstallBootstrap(int selectedBootstrapIndex, bool isCore, Func<Task> refresh)
        {
            this.threadingService.RunNonBlocking(async () =>
            {
                IVsThreadedWaitDialog2 dialog = await CreateWaitDialogAsync();
                // Per the IVsThreadedWaitDialog2 signature, the dialog shows with no delay, is not
                // cancelable and uses marquee progress.
                dialog.StartWaitDialog("DotVVM", AddBootstrapOperationTitle, string.Empty, null, string.Empty, 0, false, true);
                try
                {
                    switch (selectedBootstrapIndex)
                    {
                        case 1:
                            await this.OnBootstrapThreeInstallClickedAsync(dialog, isCore, refresh);
                            break;
                        case 2:
                            await this.OnBootstrapFourInstallClickedAsync(dialog, isCore, refresh);
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // rethrow after WaitDialog is finished
                    dialog.EndWaitDialog(out _);
                    await refresh();
                    // Rethrowing through ExceptionDispatchInfo keeps the original stack trace; it
                    // happens only after the dialog is closed and the view refreshed, so a failure
                    // does not leave the dialog open.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
                }

                // Reached only on success, because the catch block always rethrows.
                dialog.EndWaitDialog(out _);
                await refresh();
            });
        }

        private async Task OnBootstrapThreeInstallClickedAsync(IVsThreadedWaitDialog2 dialog, bool isCore, Func<Task> refresh)
        {
            // Core projects get the DotVVM Bootstrap package and the LibraryManager build package,
            // with Bootstrap and jQuery supplied through libman. Other projects get the Bootstrap
            // NuGet package instead, and null is passed for libman packages.
            await this.nugetService.InstallNugetPackagesAsync(
                isCore ? new[] 
                {
                    NugetPackage.DotvvmBootstrapPackage,
                    NugetPackage.MicrosoftWebLibraryManagerBuild
                } : new[] 
                {
                    NugetPackage.Bootstrap,
                    NugetPackage.DotvvmBootstrapPackage
                },
                isCore ? new LibmanPackage[]
                {
                    LibmanPackage.Bootstrap,
                    LibmanPackage.jQuery,
                }
                : null,
                async () =>
                {
                    // For Core, the options object points at CSS and JS files under ~/lib;
                    // otherwise the default settings factory is used. Both variants register the
                    // Bootstrap 3 controls namespace.
                    this.manageDotvvmService.AddConfigureCallToDotvvmStartup(
                        "AddBootstrapConfiguration",
                        isCore ?
                        new[]
                        {
                            @"new DotvvmBootstrapOptions
            {
                BootstrapCssUrl = ""~/lib/bootstrap/css/bootstrap.min.css"",
                BootstrapJsUrl = ""~/lib/bootstrap/js/bootstrap.min.js"",
                JQueryUrl = ""~/lib/jquery/jquery.min.js""
            }"
                        } :
                        new[]
                        {
                            "DotvvmBootstrapOptions.CreateDefaultSettings()"
                        },
                        new[] { DotvvmFrameworkControlsBootstrapNamespace });

                    await refresh();
                },
                dialog,
                AddBootstrapOperationTitle);
        }

        /// <summary>
        /// Bootstrap 4 ignores isCore: the same single package, default settings and Bootstrap4
        /// namespace are used for every project type.
        /// </summary>
        private async Task OnBootstrapFourInstallClickedAsync(IVsThreadedWaitDialog2 dialog, bool isCore, Func<Task> refresh)
        {
            await this.nugetService.InstallNugetPackagesAsync(
                new[]
                {
                    NugetPackage.DotvvmBootstrapFourPackage,
                },
                null,
                async () =>
                {
                    this.manageDotvvmService.AddConfigureCallToDotvvmStartup(
                        "AddBootstrap4Configuration",
                        new[]
                        {
                            "DotvvmBootstrapOptions.CreateDefaultSettings()"
                        },
                        new[] { DotvvmFrameworkControlsBootstrap4Namespace });

                    await refresh();
                },
                dialog,
                AddBootstrapOperationTitle);
        }

        public void InstallBusinessPack(Func<Task> refresh)
        {
            this.threadingService.RunNonBlocking(async () =>
            {
                IVsThreadedWaitDialog2 dialog = await CreateWaitDialogAsync();
                dialog.StartWaitDialog("DotVVM", AddBusinessPackOperationTitle, string.Empty, null, string.Empty, 0, false, true);

                try
                {
                    // Unlike the Bootstrap path, null is passed where the wait dialog would go,
                    // even though this method has its own dialog open.
                    await this.nugetService
                        .InstallNugetPackagesAsync(new[]
                            {
                                NugetPackage.DotvvmBusinessPackage
                            },
                            null,
                            async () =>
                            {
                                // The Business Pack is enabled by an options call with only a
                                // method name, with no arguments or namespaces as in the Bootstrap
                                // configure calls.
                                this.manageDotvvmService.AddOptionsCallToDotvvmStartup("AddBusinessPack");
                                await refresh();
                            },
                            null,
                            AddBusinessPackOperationTitle);
                }
                catch (Exception ex)
                {
                    // rethrow after WaitDialog is finished
                    dialog.EndWaitDialog(out _);
                    await refresh();
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
                }
                dialog.EndWaitDialog(out _);
                await refresh();
            });
        }

        private async Task<IVsThreadedWaitDialog2> CreateWaitDialogAsync()
        {
            var waitDialogFactory =
                (IVsThreadedWaitDialogFactory)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(
                    typeof(SVsThreadedWaitDialogFactory));
            IVsThreadedWaitDialog2 dialog = null;
            // Returns null when the factory service is unavailable or CreateInstance does not
            // return S_OK. If the factory is null, the ?. skips the call, and the null result
            // never equals S_OK. The dialog variable starts as null so it is definitely assigned
            // even when CreateInstance is skipped.
            return waitDialogFactory?.CreateInstance(out dialog) == VSConstants.S_OK ? dialog : null;
        }
    }
}
