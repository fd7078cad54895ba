/*
 * Drives the dialog where a user checks a DotVVM project's setup and manages its licensed add-on
 * packages. InitializeAsync must run after construction: it builds the view model, then computes
 * which warning panels show (DotVVM package, user sign-in, private feed, extension license), and
 * only then reads license statuses, because the per-product install switches depend on those panel
 * flags. The button handlers start trials, open purchase pages, register the private NuGet feed or
 * install packages. After sign-in, feed registration or an install, the same two refresh steps run
 * again so the view model tracks the new state.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DotVVM.Integration.VisualStudio.Classification;
using DotVVM.Integration.VisualStudio.Common.Enums;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using DotVVM.Integration.VisualStudio.Menu.Services;
using DotVVM.Integration.VisualStudio.Services;
using DotVVM.Integration.VisualStudio.VSShared.Menu.Dialogs;
using DotvvmWeb.WebApi.Models.Enums;
using DotvvmWeb.WebApi.Models.Licensing;

using Microsoft.VisualStudio.Shell;
using NuGet.Protocol.Core.Types;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
    public partial class ManageDotvvmDialog
    {
        private readonly DialogFactory dialogFactory;
        private readonly ILicenseFacade licenseFacade;
        /// <summary>
        /// Not readonly because it is created in InitializeAsync rather than in the constructor;
        /// every refresh method writes into it, so none may run before InitializeAsync.
        /// </summary>
        private ManageDotvvmDialogViewModel viewModel;
        private readonly ProjectService projectService;
        private readonly NugetService nugetService;
        private readonly ManageDotvvmService manageDotvvmService;
        /// <summary>
        /// Chooses between the Core and OWIN variants when checking for DotVVM, picking the
        /// getting-started link and installing Bootstrap.
        /// </summary>
        private readonly bool isCore;
        private readonly ISourceRepositoryProvider sourceRepositoryProvider;
        private readonly InstallDotvvmProductService installDotvvmProductService;

        public ManageDotvvmDialog(
            ILicenseFacade licenseFacade,
            DialogFactory dialogFactory,
            ManageDotvvmService manageDotvvmService,
            ProjectService projectService, 
            NugetService nugetService,
            bool isCore,
            ISourceRepositoryProvider sourceRepositoryProvider,
            InstallDotvvmProductService installDotvvmProductService)
        {
            this.isCore = isCore;
            this.sourceRepositoryProvider = sourceRepositoryProvider;
            this.installDotvvmProductService = installDotvvmProductService;
            this.licenseFacade = licenseFacade;
            this.dialogFactory = dialogFactory;
            this.projectService = projectService;
            this.nugetService = nugetService;
            this.manageDotvvmService = manageDotvvmService;
            this.InitializeComponent();
            // With no argument this sets the owner to the main window from DialogsHelper.
            this.SetOwner();
        }

        protected override void OnClosing(CancelEventArgs e)
        { 
            // Clears the project info held by the shared ManageDotvvmService before the window
            // closes.
            manageDotvvmService.ClearProjectInfo();
            base.OnClosing(e);
        }

        public async Task InitializeAsync()
        {
            this.viewModel = new ManageDotvvmDialogViewModel
                                 {
                                     SignInCommand = new RelayCommand(p => OnSignIn_Clicked()),
                                     FixNugetCommand = new RelayCommand(p => OnFixTheIssue_Clicked()),
                                     ActivateExtensionTrialCommand = new RelayCommand(p => OnActivateTrial_Clicked()),
                                     PurchaseExtensionCommand = new RelayCommand(p => OnPurchaseLicense_Clicked()),
                                     SignUpHyperLinkPath = EnvironmentConfiguration.Instance.GetApiConfig().GetLoginPageUrl(),
                                     PrivateNugetFeedHyperLinkPath = EnvironmentConfiguration.Instance.GetApiConfig().GetPrivateNugetFeedDocsUrl(),
                                     AddDotvvmPackageHyperLinkPath = this.isCore
                                                                         ? EnvironmentConfiguration.Instance.GetApiConfig().GetHowToStartCoreUrl()
                                                                         : EnvironmentConfiguration.Instance.GetApiConfig().GetHowToStartOwinUrl(),
                                     IsDarkTheme = this.IsVisualStudioDark()
                                 };

            // Must finish before the license step, because ParseStatuses reads
            // IsPackagePanelVisible and IsFeedPanelVisible to decide whether installs are allowed.
            await this.RefreshVisibilitiesAsync();
            await this.RefreshLicenseStatusInfoAsync();
            // Runs after both refreshes because it combines the four panel flags they set.
            this.SetWarningVisibility();

            // Assigned only after every property has been filled in.
            this.DataContext = this.viewModel;
        }

        private async Task RefreshLicenseStatusInfoAsync()
        {
            // The delegate hands the facade a login dialog it can use if it needs credentials; a
            // null result leaves the license-related view model properties unchanged.
            var statuses = await this.licenseFacade.GetLicenseStatusAsync(() => this.dialogFactory.GetLoginDialog());
            if (statuses != null)
            {
                this.ParseStatuses(statuses);
            }
        }

        private async Task RefreshVisibilitiesAsync()
        {
            // The four checks run one after another; the last two await the license facade.
            var hasDotvvmPackage = this.nugetService.HasDotvvmInstalled(this.isCore);
            var hasDotvvmFeed = this.CheckDotvvmFeed();
            var isUserLoggedIn = await this.CheckUserAsync();
            var isExtensionLicensed = await this.CheckExtensionLicenseAsync();

            // Panels appear in a cascade: with DotVVM missing, only the package panel (and
            // possibly the license panel) shows. For example, package installed and user signed
            // out gives the user panel only; package installed, user signed in and feed missing
            // gives the feed panel. The license panel depends only on sign-in and the extension
            // license.
            this.viewModel.IsPackagePanelVisible = !hasDotvvmPackage;
            this.viewModel.IsUserPanelVisible = !isUserLoggedIn && hasDotvvmPackage;
            this.viewModel.IsFeedPanelVisible = !hasDotvvmFeed && isUserLoggedIn && hasDotvvmPackage;
            this.viewModel.IsLicensePanelVisible = !isExtensionLicensed && isUserLoggedIn;
        }

        private void ParseStatuses(LicenseStatusDTO[] statuses)
        {
            // Package IDs always come from the stable DotVVM version's entry, and that version is
            // also what the install handlers receive later.
            var versions = NugetPackage.DotvvmVersionDictionary[NugetPackage.StableDotvvmVersion];
            this.viewModel.DotvvmVersion = NugetPackage.StableDotvvmVersion;
            foreach (var status in statuses)
            {
                // Status entries with any other product ID are skipped.
                switch (status.ProductId)
                {
                    case (int)ProductId.Extension:
                        this.viewModel.IsTrialExtensionEnabled = status.CanRequestTrial;
                        this.viewModel.IsPurchaseExtensionEnabled = status.CanPurchase;
                        break;
                    case (int)ProductId.Bootstrap:
                        {
                            // Available only when none of the three Bootstrap packages is
                            // installed. For example, if only the Bootstrap 4 package is present,
                            // this is false, installs are disabled and IsBootstrapInstalled
                            // becomes true.
                            var isPackageAvailable = this.CanPackageBeInstalled(versions.GetDotvvmBootstrapPackage().Id)
                                                     && this.CanPackageBeInstalled(versions.GetDotvvmBootstrapFourPackage().Id)
                                                     && this.CanPackageBeInstalled(versions.GetDotvvmBootstrapFivePackage().Id);

                            this.viewModel.IsTrialBootstrapEnabled = status.CanRequestTrial;
                            this.viewModel.IsPurchaseBootstrapEnabled = status.CanPurchase;
                            this.viewModel.IsRenewBootstrapEnabled = status.CanRenew;
                            // Installing needs an active commercial or trial license, no missing
                            // DotVVM package, a registered feed and no Bootstrap package already
                            // present. All three properties get the same value.
                            this.viewModel.IsInstallBootstrap3Enabled = this.viewModel.IsInstallBootstrap4Enabled =
                                this.viewModel.IsBootstrapComboBoxInstallEnabled =
                                    (status.Status == LicenseStatusType.CommercialActive || status.Status == LicenseStatusType.TrialActive) && !this.viewModel.IsPackagePanelVisible
                                    && !this.viewModel.IsFeedPanelVisible && isPackageAvailable;

                            this.viewModel.IsBootstrapInstalled = !isPackageAvailable;
                            this.viewModel.BootstrapStateMessage = GetStatusMessage(status);
                            break;
                        }
                    case (int)ProductId.BusinessPack:
                        {
                            // Business Pack has one package, so availability means that package
                            // alone is not installed.
                            var isPackageAvailable = this.CanPackageBeInstalled(versions.GetDotvvmBusinessPackPackage().Id);
                            this.viewModel.IsTrialBusinessPackEnabled = status.CanRequestTrial;
                            this.viewModel.IsPurchaseBusinessPackEnabled = status.CanPurchase;
                            this.viewModel.IsRenewBusinessPackEnabled = status.CanRenew;
                            // Uses the same rule as Bootstrap; here one value controls both
                            // whether the install control is enabled and whether it is visible.
                            this.viewModel.IsInstallBusinessPackEnabled =
                                this.viewModel.IsBusinessPackInstallVisible =
                                    (status.Status == LicenseStatusType.CommercialActive || status.Status == LicenseStatusType.TrialActive) && !this.viewModel.IsPackagePanelVisible
                                    && !this.viewModel.IsFeedPanelVisible && isPackageAvailable;
                            this.viewModel.IsBusinessPackInstalled = !isPackageAvailable;
                            this.viewModel.BusinessPackStateMessage = GetStatusMessage(status);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// True when the named package is not yet installed in the project; callers treat this as
        /// "offer the install".
        /// </summary>
        private bool CanPackageBeInstalled(string packageName)
        {
            return !this.nugetService.HasPackageInstalled(packageName);
        }

        /// <summary>
        /// Maps a license status to the line shown under a product. Dates use the current culture's
        /// short date pattern ("d"). A missing expiry date, NoLicense or any status not listed
        /// gives an empty string.
        /// </summary>
        private static string GetStatusMessage(LicenseStatusDTO status)
        {
            switch (status.Status)
            {
                case LicenseStatusType.NoLicense:
                    return "";
                case LicenseStatusType.TrialActive:
                    return status.ExpirationDate != null ? "Trial is active until " + status.ExpirationDate?.ToString("d") + "." : "";
                case LicenseStatusType.TrialExpiredBeforeReset:
                case LicenseStatusType.TrialExpired:
                    return "Trial is expired.";
                case LicenseStatusType.CommercialActive:
                    return status.ExpirationDate != null ? "License is active until " + status.ExpirationDate?.ToString("d") + "." : "";
                case LicenseStatusType.CommercialExpiredBeforeReset:
                case LicenseStatusType.CommercialExpired:
                    return "License is expired.";
            }

            return "";
        }

        private bool IsVisualStudioDark()
        {
            if (this.manageDotvvmService.GetTheme() == VisualStudioTheme.Dark)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool CheckDotvvmFeed()
        {
            var privateNugetFeed = new DotvvmPrivateNugetFeed(this.sourceRepositoryProvider);
            return privateNugetFeed.IsFeedRegistered();
        }

        /// <summary>
        /// Being signed in is judged only by the facade returning a non-null user name.
        /// </summary>
        private async Task<bool> CheckUserAsync()
        {
            var username = await this.licenseFacade.GetUserNameAsync();
            return username != null;
        }

        private async Task<bool> CheckExtensionLicenseAsync()
        {
            return await this.licenseFacade.CheckExtensionLicenseAsync(() => this.dialogFactory.GetLoginDialog());
        }

        internal void SetOwner(Window owner = null)
        {
            // An explicit owner wins; null falls back to the main window.
            this.Owner = owner ?? DialogsHelper.GetMainWindow();
        }

        private void FrameworkElement_OnInitialized(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Shows the warnings area when at least one of the four warning panels is visible; call it
        /// again after anything changes those flags.
        /// </summary>
        public void SetWarningVisibility()
        {
            this.viewModel.IsWarningsPanelVisible = this.viewModel.IsFeedPanelVisible || this.viewModel.IsPackagePanelVisible
                                                              || this.viewModel.IsLicensePanelVisible || this.viewModel.IsUserPanelVisible;
        }

        #region Event handlers

        private void OnSignIn_Clicked()
        {
            // The handler returns at once; the work runs on Visual Studio's JoinableTaskFactory.
            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
                {
                    var aboutDialog = await this.dialogFactory.GetAboutDialogAsync();
                    aboutDialog.Show();
                    aboutDialog.Activate();
                    // Setting Topmost on and then off brings the window to the front without
                    // keeping it above other windows.
                    aboutDialog.Topmost = true;
                    aboutDialog.Topmost = false;
                    aboutDialog.Focus();

                    // When the about dialog closes, the panels and license info are recomputed,
                    // since signing in there can change both.
                    aboutDialog.Closed += (sender, args) => ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
                    {
                        await this.RefreshVisibilitiesAsync();
                        await this.RefreshLicenseStatusInfoAsync();
                    });
                });
        }

        /// <summary>
        /// Does something only when the private feed is missing. It asks for credentials, registers
        /// the feed with them and then refreshes. If the user returns no credentials, nothing
        /// happens.
        /// </summary>
        private void OnFixTheIssue_Clicked()
        {
            Object config;
            var features = new DotvvmPrivateNugetFeed(this.sourceRepositoryProvider);
            if (!features.IsFeedRegistered())
            {
                var win = this.dialogFactory.GetLoginDialog();
                // Passes false to the login dialog's SetTryToInstallPrivateFeed, since this method
                // registers the feed itself right after.
                win.SetTryToInstallPrivateFeed(false);
                var credential = win.GetCredentials();
                if (credential != null)
                {
                    try
                    {
                        features.RegisterFeed(credential.UserName, credential.Password);
                        // Run blocks this handler until the refresh and warning update finish, so
                        // the dialog is current when the click returns.
                        ThreadHelper.JoinableTaskFactory.Run(async () =>
                            {
                                await this.RefreshVisibilitiesAsync();
                                await this.RefreshLicenseStatusInfoAsync();
                                this.SetWarningVisibility();
                            });
                    }
                    catch (Exception)
                    {
                        config = EnvironmentConfiguration.Instance.GetApiConfig().GetDotvvmPrivateNugetFeedDocumentationUrl();
                        MessageDialog.ShowDialog($"The DotVVM Private Nuget Feed could not be registered.\r\nPlease visit {config} for more info.", true, false, "OK", "Close", this);
                    }
                }
            }
        }

        private void OnActivateTrial_Clicked()
        {
            this.manageDotvvmService.TryActivateTrial(ProductId.Extension, () => this.dialogFactory.GetLoginDialog());
        }

        private void OnPurchaseLicense_Clicked()
        {
            Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetPurchaseDotvvmUrl());
        }

        private void OnBootstrapTrialClicked(object sender, RoutedEventArgs e)
        {
            this.manageDotvvmService.TryActivateTrial(ProductId.Bootstrap, () => this.dialogFactory.GetLoginDialog());
        }

        private void OnBusinessPackTrialClicked(object sender, RoutedEventArgs e)
        {
            this.manageDotvvmService.TryActivateTrial(ProductId.BusinessPack, () => this.dialogFactory.GetLoginDialog());
        }

        private void OnBootstrapPurchaseClicked(object sender, RoutedEventArgs e)
        {
            Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetPurchaseBootstrapUrl());
        }

        private void OnBusinessPackRenewClicked(object sender, RoutedEventArgs e)
        {
            Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetCustomerLicensesUrl());
        }

        private void OnBootstrapRenewClicked(object sender, RoutedEventArgs e)
        {
            Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetCustomerLicensesUrl());
        }

        private void OnBusinessPackInstallClicked(object sender, RoutedEventArgs e)
        {
            // Both install controls are switched off while the install runs;
            // FinishPackageInstallAsync later recomputes them from the new package state.
            this.viewModel.IsInstallBusinessPackEnabled = false;
            this.viewModel.IsBootstrapComboBoxInstallEnabled = false;
            this.installDotvvmProductService.InstallBusinessPack(this.viewModel.DotvvmVersion, async () => await this.FinishPackageInstallAsync());
        }

        private void OnBootstrapInstallClicked(object sender, RoutedEventArgs e)
        {
            // The install is driven by the combo box selection, so index 0 means nothing is chosen
            // and is ignored; any other index is passed on as the install mode.
            var mode = ((ComboBox) sender).SelectedIndex;
            if (mode == 0)
            {
                return;
            }
            this.viewModel.IsBootstrapComboBoxInstallEnabled = false;
            this.viewModel.IsBusinessPackInstallEnabled = false;
            this.installDotvvmProductService.InstallBootstrap(this.viewModel.DotvvmVersion, mode, this.isCore, async() => await this.FinishPackageInstallAsync());
        }

        private void OnBusinessPackPurchaseClicked(object sender, RoutedEventArgs e)
        {
            Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetPurchaseBusinessPackUrl());
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marks the navigation handled once the URI has been opened with the shell.
            e.Handled = true;
        }

        #endregion

        #region Finish Install Package

        /// <summary>
        /// Given to the install service as its completion callback; the visibility step must come
        /// before the license step, as in InitializeAsync.
        /// </summary>
        private async Task FinishPackageInstallAsync()
        {
            await this.RefreshVisibilitiesAsync();
            await this.RefreshLicenseStatusInfoAsync();
        }

        #endregion
    }
}
