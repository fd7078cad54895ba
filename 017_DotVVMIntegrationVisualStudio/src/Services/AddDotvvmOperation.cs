/*
 * Installs DotVVM into a Visual Studio project while a threaded wait dialog is shown.
 * AddDotvvmPackage starts the work without blocking, creates the dialog, keeps it in a field and
 * closes it when the work ends. The core routine takes one of two paths. If the project is .NET
 * Core or already has Microsoft.Owin, it installs a single DotVVM package. Otherwise it installs
 * the DotVVM OWIN package with the OWIN SystemWeb host, then adds a Startup class and a web.config
 * compilation section. On both paths the project and file edits run in a callback handed to the
 * NuGet service, and each helper posts a progress message to the shared dialog field.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem.Exceptions;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.Services
{
    /// <summary>
    /// This creates the operating component for the adding of DotVVM to the project
    /// </summary>
    public class AddDotvvmOperation
    {
        // Fields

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
        /// Shared by every private helper for progress messages. It is assigned only in
        /// AddDotvvmPackage, so the helpers that read it depend on that method having run first,
        /// even where the core routine also receives the dialog as a parameter.
        /// </summary>
        private IVsThreadedWaitDialog2? dialog;

        // Construstors
        public AddDotvvmOperation(
            IProjectSystemService projectSystemService,
            ICompilerLogger logger,
            IReportingService reportingService,
            NugetService nugetService,
            StartupService startupService,
            WebConfigService webConfigService,
            ProjectService projectService,
            IThreadingService threadingService
            )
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

        // Public Methods

        public void AddDotvvmPackage(
            FrameworkName targetFramework,
            bool isCore,
            string projectUniqueName,
            string projectFullName
        )
        {
            // Returns to the caller at once; the lambda performs the whole installation, including
            // dialog creation and cleanup.
            this.threadingService.RunNonBlocking(async () =>
            {
                // The dialog is created through a blocking call inside the non-blocking task. The
                // result is stored in the field so the private helpers update the same dialog that
                // is started here.
                this.dialog = threadingService.RunBlocking(async () => await CreateWaitDialogAsync());
                dialog.StartWaitDialog("DotVVM", AddDotvvmOperationTitle, "Starting...", null, "", 0, false, true);

                try
                {
                    await AddDotvvmPackageCoreAsync(targetFramework, isCore, projectUniqueName, projectFullName, dialog);
                }
                finally
                {
                    // Runs whether installation succeeds or throws, so the wait dialog is closed
                    // after a failure too.
                    ThreadedWaitDialogHelper.EndWaitDialog(dialog);
                }
            });
        }

        // Private methods

        private async Task AddDotvvmPackageCoreAsync(
            FrameworkName targetFramework,
            bool isCore,
            string projectUniqueName,
            string projectFullName,
            IVsThreadedWaitDialog2 dialog)
        {

            // True when isCore is set or Microsoft.Owin is present. On this path only the DotVVM
            // package matching the project kind is installed, with no version set, and no Startup
            // class or web.config change is made.
            if (this.IsOwinPackageInProject(isCore)) // owin already exists --> dotvvm package has been added before
            {
                var package = GetSuitableNugetPackage(isCore);
                await this.nugetService.InstallNugetPackagesAsync(
                    new[] { package },
                    null,
                    // after package installation, modify project file to support DotVVM
                    async () =>
                    {
                        // Only .NET Framework projects get the DotVVM project type GUID. A failure
                        // there is reported and logged inside the helper rather than thrown, so
                        // the later steps still run.
                        if (!isCore)
                            await TryAddProjectTypeGuidToProjectAsync(projectUniqueName);

                        // A FileAlreadyExistsException is swallowed so that an existing
                        // DotvvmStartup file does not stop the configure and folder steps.
                        try // add DotvvmStartup class (for net framework)
                        {
                            await this.AddDotvvmStartupToProjectAsync(isCore, projectUniqueName);
                        }
                        catch (FileAlreadyExistsException)
                        {
                        }

                        // Configure calls are added only if the project already has a Startup
                        // file; otherwise the helper only warns the user.
                        await this.TryAddConfigureCallsToStartupAsync(isCore, projectUniqueName, projectFullName);
                        await this.AddFoldersToProjectAsync(projectUniqueName, "Views", "ViewModels");
                    },
                    dialog,
                    AddDotvvmOperationTitle);
            }
            else // dvvm package is not installed and DotVVM nuget package has to be added.
            {
                // Both packages on this path are given explicit versions, unlike the versionless
                // package chosen in the other branch.
                var dotvvmNugetPackage = new NugetPackage
                {
                    Id = NugetPackage.DotvvmOwinPackageName,
                    Version = "2.5.0"
                };

                var owinNugetPackage = new NugetPackage
                {
                    Id = "Microsoft.Owin.Host.SystemWeb",
                    Version = "4.1.0"
                };
                dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Installing nuget packages...", 0, 0, false, out var _);

                await nugetService.InstallNugetPackagesAsync(new[]{dotvvmNugetPackage, owinNugetPackage}, null, async () =>
                {
                    await TryAddProjectTypeGuidToProjectAsync(projectUniqueName);

                    // The DotvvmStartup step runs only if adding Startup did not throw. If Startup
                    // already exists, the exception also skips DotvvmStartup, and execution
                    // continues with web.config.
                    try
                    {
                        await this.AddStartupToProjectAsync(projectUniqueName, dialog);
                        await this.AddDotvvmStartupToProjectAsync(false, projectUniqueName);
                    }
                    catch (FileAlreadyExistsException)
                    {
                    }

                    dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Updating web.config...", 0, 0, false, out var _);

                    // Runs only on this path; projects that already had OWIN or are .NET Core keep
                    // their web.config untouched.
                    webConfigService.AddCompilationSectionToWebConfig(targetFramework);
                    await AddFoldersToProjectAsync(projectUniqueName, "Views", "ViewModels");


                }, dialog, AddDotvvmOperationTitle);
            }
        }

        private async Task AddStartupToProjectAsync(string projectUniqueName, IVsThreadedWaitDialog2 dialog)
        {

            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Adding Startup to project...", 0, 0, false, out var _);
            await this.projectService.AddStartupToProjectAsync(projectUniqueName);
        }

        private async Task AddDotvvmStartupToProjectAsync(bool isCore, string projectUniqueName)
        {
            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Adding Startup file...", 0, 0, false, out var _);
            await this.projectService.AddDotvvmStartupToProjectAsync(isCore, projectUniqueName);
        }

        /// <summary>
        /// The result separates names already present as project items from folders already on
        /// disk. Each non-empty list becomes one warning that lists the names one per line, and the
        /// same text is logged as an error. An empty result produces no message.
        /// </summary>
        private async Task AddFoldersToProjectAsync(string projectUniqueName, params string[] folderNames)
        {
            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Finishing...", 0, 0, false, out var _);
            var result = await this.projectSystemService.AddFoldersToProjectAsync(projectUniqueName, folderNames);
            if (result.ExistingProjectItems.Any())
            {
                var message = "Could not add folders to a project as they are already present in the project:\n " + string.Join("\n", result.ExistingProjectItems);
                this.reportingService.ReportWarning("Folder already in the project.", message);
                this.logger.LogError(message);
            }
            if (result.ExistingFolderOnDisk.Any())
            {
                var message = "Some folders were already present on disk and were added to the project:\n " + string.Join("\n", result.ExistingFolderOnDisk);
                this.reportingService.ReportWarning("Folder already present on disk.", message);
                this.logger.LogError(message);
            }
        }

        private async Task<bool> ExistsStartupFileInProjectAsync(string projectUniqueName)
        {
            var exist = await this.projectService.IsStartupInProjectAsync(projectUniqueName);
            return exist;
        }

        /// <summary>
        /// Returns true for every .NET Core project without checking packages. For .NET Framework
        /// it returns true only when Microsoft.Owin is installed.
        /// </summary>
        private bool IsOwinPackageInProject(bool isCore)
        {
            bool isOwinPackageInProject = true;
            if (!isCore && !this.projectService.CheckIfPackageIsInstalled(false, "Microsoft.Owin"))
            {
                isOwinPackageInProject = false;
            }

            return isOwinPackageInProject;
        }

        private async Task<IVsThreadedWaitDialog2?> CreateWaitDialogAsync()
        {
            // Looks up the wait dialog factory from the global async service provider. If the
            // service is missing or CreateInstance does not return S_OK, the method returns null.
            var factory = (await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsThreadedWaitDialogFactory))) as IVsThreadedWaitDialogFactory;

            IVsThreadedWaitDialog2? dialog = null;
            if (factory?.CreateInstance(out dialog) == VSConstants.S_OK)
            {
                return dialog;
            }
            else {
                return null;
            }

        }

        /// <summary>
        /// Any exception from editing the project file is caught, shown as an error and logged. The
        /// installation then continues without the DotVVM flavor in the project file.
        /// </summary>
        private async Task TryAddProjectTypeGuidToProjectAsync(string projectUniqueName)
        {
            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Updating project...", 0, 0, false, out var _);
            try
            {
                await this.projectSystemService.AddDotvvmProjectTypeGuidToProjectFileAsync(projectUniqueName);
            }
            catch (Exception e)
            {
                this.reportingService
                    .ReportError("Failed adding dotvvm flavor", "Failed adding dotvvm flavor to the project file.");
                this.logger.LogException(e);
            }
        }

        private async Task TryAddConfigureCallsToStartupAsync(bool isCore, string projectUniqueName, string projectFullName)
        {
            dialog.UpdateProgress("DotVVM", AddDotvvmOperationTitle, "Configuring DotVVM...", 0, 0, false, out var _);
            if (await this.ExistsStartupFileInProjectAsync(projectUniqueName))
            {
                await this.startupService.AddConfigureCallsToStartupAsync(isCore, projectFullName);
            }
            else
            {
                // Reached when no Startup file is found; the user is told to call app.UseDotVVM()
                // in the OWIN Startup class manually.
                this.reportingService.ReportWarning("Warning", "The Microsoft.Owin NuGet package is already installed in the project.\u00A0" +
                                                                "\r\nIn order to use DotVVM, you need to call app.UseDotVVM() in Owin Startup class." +
                                                                "\r\nSee the documentation for more info.");
            }
        }

        /// <summary>
        /// Core projects get the ASP.NET Core DotVVM package and Framework projects the OWIN one;
        /// only the Id is filled in.
        /// </summary>
        private NugetPackage GetSuitableNugetPackage(bool isCore)
        {
            NugetPackage package;
            if (isCore)
            {
                package = new NugetPackage
                {
                    Id = NugetPackage.DotvvmAspNetCorePackageName
                };
            }
            else
            {
                package = new NugetPackage
                {
                    Id = NugetPackage.DotvvmOwinPackageName
                };
            }

            return package;
        }
    }
}
