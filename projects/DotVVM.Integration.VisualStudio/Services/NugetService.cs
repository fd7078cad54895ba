/*
 * Installs NuGet packages, and optionally LibMan client-side libraries, into the project chosen in
 * the DotVVM management dialog, and checks whether DotVVM packages are installed in the project
 * selected in Solution Explorer. InstallNugetPackagesAsync drives the work: it resolves the target
 * project from the dialog's stored ProjectInfo, installs each package on a background thread, then
 * saves the project and runs an optional callback. Progress goes to an optional Visual Studio wait
 * dialog, fed both by the install loop and by NuGet's PackageInstalling event.
 */
using DotVVM.Framework.Hosting;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Libman;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Shared.Libman;
using DotVVM.Integration.VisualStudio.InfoBarService;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using EnvDTE;
using Microsoft.VisualStudio.Threading;
using Microsoft.VisualStudio.Shell.Interop;
using NuGet.VisualStudio;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Services
{
    [Export]
    public class NugetService
    {
        private readonly IDialogsHelper dialogsHelper;
        private readonly ICompilerLogger compilerLogger;
        private readonly IDotvvmErrorLogger logger;

        private readonly IThreadingService threadingService;
        /// <summary>
        /// Source of PackageInstalling notifications that InstallNugetPackagesAsync relays to its
        /// wait dialog while it installs.
        /// </summary>
        private readonly IVsPackageInstallerEvents vsPackageInstallerEvents;
        private readonly IVsPackageInstallerServices vsPackageInstallerServices;
        private readonly InfoBarService.InfoBarService notifier;
        private readonly IVsPackageInstaller2 vsPackageInstaller;
        private readonly IProjectSystemService projectSystemService;

        /// <summary>
        /// MEF supplies every dependency; the constructor only stores them.
        /// </summary>
        [ImportingConstructor]
        public NugetService(IThreadingService threadingService,
            IVsPackageInstallerEvents vsPackageInstallerEvents,
            IVsPackageInstallerServices vsPackageInstallerServices,
            IVsPackageInstaller2 vsPackageInstaller,
            InfoBarService.InfoBarService notifier,
            IProjectSystemService projectSystemService,
            IDialogsHelper dialogsHelper,
            ICompilerLogger compilerLogger,
            IDotvvmErrorLogger logger)
        {
            this.threadingService = threadingService;
            this.vsPackageInstallerEvents = vsPackageInstallerEvents;
            this.vsPackageInstallerServices = vsPackageInstallerServices;
            this.vsPackageInstaller = vsPackageInstaller;
            this.notifier = notifier;
            this.projectSystemService = projectSystemService;
            this.dialogsHelper = dialogsHelper;
            this.compilerLogger = compilerLogger;
            this.logger = logger;
        }

        public bool HasPackageInstalled(string packageName)
        {
            // Uses the first item selected in Solution Explorer rather than the project chosen in
            // the management dialog.
            var project = DTEHelper.DTE.SelectedItems.Item(1)?.Project;
            if (project is null)
                return false;

            return vsPackageInstallerServices.IsPackageInstalled(project, packageName);
        }
        public bool HasDotvvmInstalled(bool isCore)
        {
            // The package that marks a DotVVM project depends on the hosting model:
            // DotVVM.AspNetCore for ASP.NET Core, DotVVM.Owin otherwise.
            return isCore
                 ? this.HasPackageInstalled("DotVVM.AspNetCore")
                 : this.HasPackageInstalled("DotVVM.Owin");
        }


        internal async Task InstallNugetPackagesAsync(IEnumerable<NugetPackage> nugetPackages, IEnumerable<LibmanPackage> libmanPackages = null, Func<Task> afterProjectSaveAction = null, IVsThreadedWaitDialog2 dialog = null, string operationTitle = "")
        {
            // NuGet raises this event for packages it installs, so the dialog shows their ids as
            // they are added, not just the ids in the caller's list.
            VsPackageEventHandler packageInstallingHandler = new VsPackageEventHandler(metadata => { dialog?.UpdateProgress(operationTitle, "Adding " + metadata.Id + " NuGet package...", "", 0, 0, true, out var cancel); });
            vsPackageInstallerEvents.PackageInstalling += packageInstallingHandler;

            try
            {
                // The project lookup and the dialog updates below start on the UI thread.
                await this.threadingService.SwitchToUiThreadAsync();
                var project = await this.GetCurrentSelectedProjectAsync();
                // With no project in the dialog, nothing is installed; the finally block still
                // detaches the handler.
                if (project is null)
                    return;

                foreach (var package in nugetPackages)
                {
                    dialog?.UpdateProgress(operationTitle,
                        "Adding " + package.Id + " NuGet package...",
                        "", 0, 0, true, out var cancel);
                    // Packages install one at a time, in the order given.
                    await this.InstallPackageAsync(project, package);
                }

                if (libmanPackages != null)
                    new LibmanPackageManager(project).InstallPackages("wwwroot", libmanPackages);

                // Saving comes after the NuGet and LibMan changes so they are written to the
                // project file before afterProjectSaveAction runs.
                project.Save("");
                if (afterProjectSaveAction is object)
                    await afterProjectSaveAction();
            }
            catch (NotSupportedProjectLayoutException)
            {
                // An unsupported project layout goes back to the caller instead of being logged
                // and swallowed like other failures.
                throw;
            }
            catch (Exception ex)
            {
                // Other failures are reported to telemetry and the compiler log, and the method
                // then returns normally, so callers cannot tell that the install failed.
                await this.logger.TrackExceptionAsync(ex, ex.HResult, $"Installation of NuGet packages failed.");
                this.compilerLogger.LogError($"An error occurred when adding NuGet package {ex.Message}.");
            }
            finally
            {
                // Detaching in finally keeps this call's handler from firing on later installs,
                // whether the method returns, fails or leaves early.
                vsPackageInstallerEvents.PackageInstalling -= packageInstallingHandler;
            }            
        }

        private async Task InstallPackageAsync(Project project, NugetPackage package, Func<Task> afterInstallAction = null)
        {
            // The NuGet installer calls run off the UI thread.
            await this.threadingService.SwitchToBackgroundAsync();
            // An empty or whitespace version means the newest stable release; prereleases are
            // excluded and dependencies are always installed.
            if (string.IsNullOrWhiteSpace(package.Version))
            {
                this.vsPackageInstaller.InstallLatestPackage(package.SourceUrl, project, package.Id, includePrerelease: false, ignoreDependencies: false);
            }
            else
            {
                this.vsPackageInstaller.InstallPackage(package.SourceUrl, project, package.Id, package.Version, ignoreDependencies: false);
            }

            if (afterInstallAction is object)
                await afterInstallAction();
        }

        internal async Task<Project> GetCurrentSelectedProjectAsync()
        {
            // The project comes from the ProjectInfo stored with the DotVVM management dialog; an
            // empty one yields null.
            var projectInfo = this.dialogsHelper.GetDialogValue<ProjectInfo>(DialogsGuid.ProjectInfoManageDotvvm);
            if (projectInfo.IsEmpty())
                return null;

            var projectSystemService = this.projectSystemService as ProjectSystemService;
            return await projectSystemService.GetProjectByGuidAsync(projectInfo.Id);
        }
    }

    /// <summary>
    /// Package lists per target: NuGet packages for .NET Framework and for .NET Core, plus LibMan
    /// packages, which exist only for .NET Core.
    /// </summary>
    public class NugetServicePackages
    {
        public List<NugetPackage> FullFrameworkPackages { get; set; }

        public List<NugetPackage> NetCorePackages { get; set; }

        public List<LibmanPackage> NetCoreLibmanPackages { get; set; }
    }
}
