using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using DotVVM.Integration.VisualStudio.CommandsDeclaration;
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Compiler.ErrorList;
using DotVVM.Integration.VisualStudio.Diagnostics;
using DotVVM.Integration.VisualStudio.Dialogs;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using DotVVM.Integration.VisualStudio.FindResults;
using DotVVM.Integration.VisualStudio.Licensing;
using DotVVM.Integration.VisualStudio.Testing;
using DotVVM.Integration.VisualStudio.VsPackages;
using DotVVM.Integration.VisualStudio.VSShared.ProjectSystem;
using DotVVM.Integration.VisualStudio.VSShared.ToolsOptions;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Task = System.Threading.Tasks.Task;

namespace DotVVM.Integration.VisualStudio
{
    /// <summary>
    /// The package Visual Studio loads (in the background, when it starts): it sets up the DotVVM menu commands and the
    /// Diagnostics window command, offers the Find Symbol library (LibraryManager) as a service, subscribes the project
    /// system to the solution events, starts the Output pane, the Error List and the UI-testing server, runs the startup
    /// parts (IRunInitializeOnStartup) and, when AutoCheckNewVersion is on, checks for a newer version. The editor features are MEF parts and do not go through the package.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [InstalledProductRegistration(VsPackagesConfiguration.ProductName, VsPackagesConfiguration.ProductName, VsPackagesConfiguration.Version)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideAutoLoad(UIContextGuids80.NoSolution, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideOptionPage(typeof(DotvvmCompilerOptionsPage), "DotVVM", "Compiler", 0, 0, true)]
    [ProvideOptionPage(typeof(DotvvmProxyOptionsPage), "DotVVM", "Proxy", 0, 0, true)]
    [ProvideOptionPage(typeof(DotvvmOptionPageGrid), "DotVVM", "General", 0, 0, true)]
    [ProvideToolWindow(typeof(DiagnosticsToolWindow))]
    [ProvideService(typeof(LibraryManager), IsAsyncQueryable = true)]
    // The snippet language and its snippet index path, so Insert Snippet can find dothtml snippets.
    [ProvideLanguageCodeExpansion(
        "86D487B0-7F1D-402B-919B-2C3B4794DEA2",
        "Dothtml",
        106,
        "Dothtml",
        @"%InstallRoot%\Web\Snippets\Dothtml\1033\dothtml.xml",
        ForceCreateDirs = @"%InstallRoot%\Web\Snippets\Dothtml\1033\",
        SearchPaths = @"%InstallRoot%\Web\Snippets\Dothtml\1033\")]
    [Guid(PackageGuidString)]
    public sealed class DotvvmPackage : AsyncPackage
    {
        public const string PackageGuidString = "1B39C66B-16E9-4B17-A90D-841357CC282D";

        private DotvvmTestingServer testingServer;

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // DotvvmTreeItemsPresenter asks the global provider for the LibraryManager type.
            AddService(typeof(LibraryManager), CreateLibraryManagerAsync, promote: true);

            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            var dte = await GetServiceAsync(typeof(DTE)) as DTE2;
            var menuCommandService = (OleMenuCommandService)await GetServiceAsync(typeof(IMenuCommandService));
            var componentModel = (IComponentModel)await GetServiceAsync(typeof(SComponentModel));

            var checkUpdates = SetupMenuCommands(this, dte, menuCommandService, componentModel);
            testingServer = StartServices(dte, componentModel);

            // The project system caches follow the solution through these events.
            await componentModel.GetService<ISolutionEventsHandler>().RegisterEvents(this);

            foreach (var startup in componentModel.GetExtensions<IRunInitializeOnStartup>())
            {
                startup.Initialize(this);
            }

            if (checkUpdates.Configuration.GetPersistent().AutoCheckNewVersion)
            {
                _ = checkUpdates.SilentCheck();
            }
        }

        /// <summary>
        /// Creates the menu command handlers and adds their commands to the menu command service (ids as in the command
        /// table), and keeps the commands whose state follows the licence up to date. Returns the update check handler.
        /// </summary>
        public static CheckUpdatesCommandHandler SetupMenuCommands(Package package, DTE2 dte, OleMenuCommandService menuCommandService, IComponentModel componentModel)
        {
            var checkUpdates = new CheckUpdatesCommandHandler();

            new DocsCommandHandler().SetupCommands(dte, menuCommandService);
            new OptionsCommandHandler().SetupCommands(dte, menuCommandService);
            new AboutUsCommandHandler(componentModel.GetService<DialogFactory>()).SetupCommands(dte, menuCommandService);
            checkUpdates.SetupCommands(dte, menuCommandService);
            new ReportingCommandHandler().SetupCommands(dte, menuCommandService);
            new BuyCommercialCommandHandler().SetupCommands(dte, menuCommandService);
            new DiagnosticsToolCommand(package).SetupCommands(dte, menuCommandService);

            componentModel.GetService<ILicenseFacade>().LicenseChanged += (sender, args) => ExtensionActivationManager.Activate();
            ExtensionActivationManager.Activate();

            return checkUpdates;
        }

        /// <summary>
        /// Starts what the package's parts reach outside MEF: the automation object the Output pane writes through, the
        /// Error List of the view compilation errors, and the UI-testing server with the message handlers it imports.
        /// </summary>
        public static DotvvmTestingServer StartServices(DTE2 dte, IComponentModel componentModel)
        {
            DTEHelper.DTE = dte;
            componentModel.GetService<ICompilationErrorsListProvider>().Initialize();

            var testingServer = new DotvvmTestingServer();
            componentModel.DefaultCompositionService.SatisfyImportsOnce(testingServer);
            return testingServer;
        }

        private async System.Threading.Tasks.Task<object> CreateLibraryManagerAsync(IAsyncServiceContainer container, CancellationToken cancellationToken, Type serviceType)
        {
            var libraryManager = await LibraryManager.GetLibraryManagerAsync(this);

            // The object manager searches only the libraries registered with it (IVsFindSymbol.DoSearch by library GUID).
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            if (libraryManager != null && await GetServiceAsync(typeof(SVsObjectManager)) is IVsObjectManager2 objectManager)
            {
                ErrorHandler.ThrowOnFailure(objectManager.RegisterSimpleLibrary(libraryManager, out _));
            }

            return libraryManager;
        }
    }
}
