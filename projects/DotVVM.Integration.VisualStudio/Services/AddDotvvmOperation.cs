/*
 * Adds the DotVVM framework to a Visual Studio project while a threaded wait dialog shows
 * progress. The public entry opens the dialog and hands it to the core routine, which picks the
 * NuGet packages and passes the remaining setup as a callback to the package installer. That
 * callback can add the project type guid, an OWIN Startup, a DotvvmStartup file, configure calls,
 * the Views and ViewModels folders, and a web.config compilation section. The dialog is kept in a
 * field because several step helpers update it without taking it as a parameter. Failures from the
 * core routine become a warning, and the dialog is closed either way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.ProjectSystem.Exceptions;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.Services
{
    /// <summary>
    /// The dialog field is overwritten on each AddDotvvmPackage call; CommandService builds a new
    /// instance for every request.
    /// </summary>
    public class AddDotvvmOperation   
    {
        private const string AddDotvvmOperationTitle = "Adding DotVVM framework to project...";

        private readonly IProjectSystemService projectSystemService;
        private readonly ICompilerLogger logger;
        private readonly IReportingService reportingService;
        private readonly NugetService nugetService;
        private readonly StartupService startupService;
        private readonly WebConfigService webConfigService;
        private readonly ProjectService projectService;
        private readonly IThreadingService threadingService;

        /// <summary>
        /// Assigned at the start of AddDotvvmPackage; the helpers that take no dialog parameter
        /// read it, so they must run after that assignment.
        /// </summary>
        private IVsThreadedWaitDialog2 dialog;

        public AddDotvvmOperation (IProjectSystemService projectSystemService, ICompilerLogger logger, IReportingService reportingService, NugetService nugetService,
            StartupService startupService, WebConfigService webConfigService, ProjectService projectService, IThreadingService threadingService)
        {
            this.projectSystemService = projectSystemService;
            this.logger = logger;
            this.reportingService = reportingService;
            this.nugetService = nugetService;
            this.startupService = startupService;
            this.webConfigService = webConfigService;
            this.projectService = projectService;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Hands the work to RunNonBlocking and does not await it, so the caller gets no result or
        /// exception back; failures surface only as a reported warning.
        /// </summary>
        public void AddDotvvmPackage(System.Runtime.Versioning.FrameworkName targetFramework, bool isCore, Guid projectGuidId, string projectFullName)
        {
            this.threadingService.RunNonBlocking(async () =>
            {
                // The dialog factory is fetched asynchronously, and RunBlocking waits for it so
                // the dialog exists before StartWaitDialog is called.
                this.dialog = this.threadingService.RunBlocking(async () => await this.CreateWaitDialogAsync());

                // Shows the dialog with no delay, without a cancel option, and with marquee
                // progress instead of a step count.
                dialog.StartWaitDialog("DotVVM", AddDotvvmOperationTitle, "Starting...", null, "", 0, false, true);

                try
                {
                    await AddDotvvmPackageCoreAsync(targetFramework, isCore, projectGuidId, projectFullName, this.dialog);
                }
                catch (Exception ex)
                {
                    reportingService.ReportWarning("Failed adding DotVVM into the project", ex.Message);
                }
                finally
                {
                    // Runs whether the core routine finished or threw, so the dialog is closed
                    // after failures too.
                    ThreadedWaitDialogHelper.EndWaitDialog(this.dialog);
                }
            });
        }

        private async Task AddDotvvmPackageCoreAsync(System.Runtime.Versioning.FrameworkName targetFramework, bool isCore, Guid projectGuidId, string projectFullName, IVsThreadedWaitDialog2 dialog)
        {
            // Records whether this run added the OWIN host package; only then is an OWIN Startup
            // file created later.
            var owinPackageAdded = false;

            var packages = new List<NugetPackage> { GetDotvvmNugetPackage(isCore) };

            // Core projects get only the ASP.NET Core DotVVM package. Example: a non-Core project
            // without Microsoft.Owin installed gets two packages and sets owinPackageAdded to
            // true.
            if (!isCore && !IsOwinPackageInProject(isCore))
            {
                packages.Add(NugetPackage.MicrosoftOwinHostSystemWeb);
                owinPackageAdded = true;
            }

            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Installing NuGet packages...", 0, 0, false, out _);

            // Project edits go to InstallNugetPackagesAsync as a callback together with the dialog
            // and title; when the callback runs is decided there.
            await this.nugetService.InstallNugetPackagesAsync(packages, null, async () =>
            {
                if (!isCore)
                {
                    // A failure here is reported and logged inside the helper, so the remaining
                    // steps still run.
                    await this.TryAddProjectTypeGuidToProjectAsync(projectGuidId);
                    if (owinPackageAdded)
                    {
                        try
                        {
                            // An existing Startup file is tolerated by ignoring
                            // FileAlreadyExistsException.
                            await this.AddStartupToProjectAsync(projectGuidId, dialog);
                        }
                        catch (FileAlreadyExistsException)
                        { }
                    }
                }

                try
                {
                    // An existing DotvvmStartup file is not an error; any other exception
                    // propagates out of the callback.
                    await this.AddDotvvmStartupToProjectAsync(isCore, projectGuidId);
                }
                catch (FileAlreadyExistsException)
                { }

                // Unlike the project type step, exceptions from this call are not caught here.
                await this.TryAddConfigureCallsToStartupAsync(isCore, projectGuidId, projectFullName);
                await this.AddFoldersToProjectAsync(projectGuidId, "Views", "ViewModels");

                if (!isCore)
                {
                    dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Updating web.config...", 0, 0, false, out _);
                    // Skipped for Core projects; the target framework is passed to the compilation
                    // section writer.
                    this.webConfigService.AddCompilationSectionToWebConfig(targetFramework);
                }
            }, dialog, AddDotvvmOperationTitle);
        }

        private async Task AddStartupToProjectAsync(Guid projectGuidId, IVsThreadedWaitDialog2 dialog)
        {
            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Adding Startup file to the project...", 0, 0, false, out _);
            await this.projectService.AddStartupToProjectAsync(projectGuidId);
        }

        /// <summary>
        /// Uses the dialog field rather than a parameter.
        /// </summary>
        private async Task AddDotvvmStartupToProjectAsync(bool isCore, Guid projectGuidId)
        {
            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Adding DotvvmStartup file to the project...", 0, 0, false, out _);
            await this.projectService.AddDotvvmStartupToProjectAsync(isCore, projectGuidId);
        }

        /// <summary>
        /// Folders already in the project and folders already on disk are checked independently, so
        /// one call can produce two warnings; neither case throws.
        /// </summary>
        private async Task AddFoldersToProjectAsync(Guid projectGuidId, params string[] folderNames)
        {
            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Finishing...", 0, 0, false, out _);

            var result = await this.projectSystemService.AddFoldersToProjectAsync(projectGuidId, folderNames);

            if (result.ExistingProjectItems.Any())
            {
                var message = $"Could not add folders to a project as they are already present in the project:\n " + string.Join("\n", result.ExistingProjectItems);
                reportingService.ReportWarning("Folder already in the project.", message);
                logger.LogError(message);
            }

            if (result.ExistingFolderOnDisk.Any())
            {
                var message = $"Some folders were already present on disk and were added to the project:\n " + string.Join("\n", result.ExistingFolderOnDisk);
                reportingService.ReportWarning("Folder already present on disk.", message);
                logger.LogError(message);
            }
        }

        /// <summary>
        /// Returns true for Core projects without checking packages; for others, true only when
        /// Microsoft.Owin is reported as installed.
        /// </summary>
        private bool IsOwinPackageInProject(bool isCore)
        {
            var owinPackageIsInProject = true;

            if (!isCore && !projectService.CheckIfPackageIsInstalled(false, "Microsoft.Owin"))
            {
                owinPackageIsInProject = false;
            }

            return owinPackageIsInProject;
        }

        /// <summary>
        /// Returns null if the factory service is unavailable or CreateInstance does not return
        /// S_OK.
        /// </summary>
        private async Task<IVsThreadedWaitDialog2> CreateWaitDialogAsync()
        {
            var dialogFactory = (IVsThreadedWaitDialogFactory)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsThreadedWaitDialogFactory));
            IVsThreadedWaitDialog2 dialog = null;
            if (dialogFactory?.CreateInstance(out dialog) == VSConstants.S_OK)
            {
                return dialog;
            }

            return null;
        }

        /// <summary>
        /// Exceptions are reported and logged here so that a failed project file edit does not stop
        /// the later setup steps.
        /// </summary>
        private async Task TryAddProjectTypeGuidToProjectAsync(Guid projectGuidId)
        {
            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Updating project...", 0, 0, false, out _);
            try
            {
                await this.projectSystemService.AddDotvvmProjectTypeGuidToProjectFileAsync(projectGuidId);
            }
            catch (Exception ex)
            {
                this.reportingService.ReportError("Failed adding DotVVM project type", "Failed adding DotVVM project type guid to the project file.");
                this.logger.LogException(ex);
            }
        }

        private async Task TryAddConfigureCallsToStartupAsync(bool isCore, Guid projectGuidId, string projectFullName)
        {
            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Configuring DotVVM...", 0, 0, false, out _);
            await this.startupService.AddConfigureCallsToStartupAsync(isCore, projectFullName);
        }

        /// <summary>
        /// Both packages come from the entry for StableDotvvmVersion, so Core and OWIN projects get
        /// the same DotVVM version.
        /// </summary>
        private NugetPackage GetDotvvmNugetPackage(bool isCore)
        {
            return isCore
                ? NugetPackage.DotvvmVersionDictionary[NugetPackage.StableDotvvmVersion].GetDotvvmFrameworkAspNetCorePackage()
                : NugetPackage.DotvvmVersionDictionary[NugetPackage.StableDotvvmVersion].GetDotvvmFrameworkOwinPackage();
        }
    }
}
