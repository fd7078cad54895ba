/*
 * Backs a WPF window that checks a project's DotVVM setup and the user's licenses, then offers
 * fixes, trials, purchases and package installs. After construction, InitializeAsync must run. It
 * builds the view model and sets the warning panels from the package, feed, sign-in and
 * extension-license checks. It then applies the per-product license statuses, which read those
 * panel flags, and only then binds the view model. Handlers hand work to the license facade,
 * ManageDotvvmService and InstallDotvvmProductService, or open web pages. Sign-in, feed
 * registration and installs rerun the same two refreshes afterwards.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Diagnostics.Commands;
using DotVVM.Integration.VisualStudio.Menu.Services;
using DotVVM.Integration.VisualStudio.Services;
using DotVVM.Integration.VisualStudio.VSShared.Menu.Dialogs;
using DotvvmWeb.WebApi.Models.Licensing;
using Microsoft.VisualStudio.Shell;
using NuGet.Protocol.Core.Types;
using Process = System.Diagnostics.Process;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
  /// <summary>
  /// Interaction logic for ManageDotvvmDialog.xaml
  /// </summary>
  public partial class ManageDotvvmDialog : Window
  {
    private readonly DialogFactory dialogFactory;
    private readonly ILicenseFacade licenseFacade;
    private ManageDotvvmDialogViewModel viewModel;
    private readonly ProjectService projectService;
    private readonly ManageDotvvmService manageDotvvmService;
    /// <summary>
    /// Chooses the Core or OWIN variant for package checks, the how-to link and the Bootstrap
    /// install.
    /// </summary>
    private readonly bool isCore;

    private readonly ISourceRepositoryProvider sourceRepositoryProvider;
    private readonly InstallDotvvmProductService installDotvvmProductService;

    public ManageDotvvmDialog(
      ILicenseFacade licenseFacade,
      DialogFactory dialogFactory,
      ManageDotvvmService manageDotvvmService,
      ProjectService projectService,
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
      this.manageDotvvmService = manageDotvvmService;

      InitializeComponent();
      // Parents the dialog to the main window unless SetOwner is later called with another owner.
      this.SetOwner();
    }

    /// <summary>
    /// Clears the project info held by ManageDotvvmService on every close, including a cancelled
    /// one, because the base call comes after it.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      this.manageDotvvmService.ClearProjectInfo();
      base.OnClosing(e);
    }

    /// <summary>
    /// Must be awaited before the dialog is shown; until it finishes, viewModel is null and the
    /// handlers that touch it would fail.
    /// </summary>
    public async Task InitializeAsync()
    {
      viewModel = new ManageDotvvmDialogViewModel
      {
        SignInCommand = new RelayCommand(OnSignIn_Clicked),
        FixNugetCommand = new RelayCommand(OnFixTheIssue_Clicked),

        ActivateExtensionTrialCommand = new RelayCommand(OnActivateTrial_Clicked),
        PurchaseExtensionCommand = new RelayCommand(OnPurchaseLicense_Clicked),

        SignUpHyperLinkPath = EnvironmentConfiguration.Instance.GetApiConfig().GetLoginPageUrl(),
        PrivateNugetFeedHyperLinkPath = EnvironmentConfiguration.Instance.GetApiConfig().GetPrivateNugetFeedDocsUrl(),
        AddDotvvmPackageHyperLinkPath = isCore ? EnvironmentConfiguration.Instance.GetApiConfig().GetHowToStartCoreUrl() : EnvironmentConfiguration.Instance.GetApiConfig().GetHowToStartOwinUrl(),

        IsDarkTheme = IsVisualStudioDark()
      };

      // Order matters: ParseStatuses, reached through RefreshLicenseStatusInfoAsync, reads
      // IsPackagePanelVisible and IsFeedPanelVisible, so the visibilities must be set first.
      await RefreshVisibilitiesAsync();
      await RefreshLicenseStatusInfoAsync();

      SetWarningVisibility();
      // Binding happens last, so the view first sees a model whose flags are already filled in.
      DataContext = viewModel;
    }

    private async Task RefreshLicenseStatusInfoAsync()
    {
      var result = await this.licenseFacade.GetLicenseStatusAsync(() =>
      {
        var loginDialog = this.dialogFactory.GetLoginDialog();
        return loginDialog;
      }, false);

      // A null status array leaves every product flag as it was, so the trial, purchase and
      // install controls keep their previous values.
      if (result != null)
      {
        ParseStatuses(result);
      }
    }

    /// <summary>
    /// Example: package present, user signed in, feed missing, no extension license gives
    /// IsFeedPanelVisible and IsLicensePanelVisible. If the package is missing, only the package
    /// panel and possibly the license panel show, because the user and feed panels require the
    /// package.
    /// </summary>
    private async Task RefreshVisibilitiesAsync()
    {
      bool hasDotvvmPackage = this.projectService.HasProjectDotvvmPackage(this.isCore);
      bool hasDotvvmFeed = this.CheckDotvvmFeed();
      bool isUserLoggedIn = await this.CheckUserAsync();
      bool hasExtensionLicense = await this.CheckExtensionLicenseAsync();

      viewModel.IsPackagePanelVisible = !hasDotvvmPackage;
      viewModel.IsUserPanelVisible = !isUserLoggedIn && hasDotvvmPackage;
      viewModel.IsFeedPanelVisible = !hasDotvvmFeed && isUserLoggedIn && hasDotvvmPackage;
      viewModel.IsLicensePanelVisible = !hasExtensionLicense && isUserLoggedIn;
    }

    /// <summary>
    /// Entries with product id 1, 2 or 3 set the extension, Bootstrap or Business Pack flags in
    /// turn. Any other id is ignored, and a product missing from the array keeps its old flags.
    /// </summary>
    private void ParseStatuses(LicenseStatusDTO[] statuses)
    {
      foreach (var item in statuses)
      {
        switch (item.ProductId)
        {
          case 1:
            viewModel.IsTrialExtensionEnabled = item.CanRequestTrial;
            viewModel.IsPurchaseExtensionEnabled = item.CanPurchase;
            break;
          case 2:
            var canInstallOwinVersion = CanPackageBeInstalled(DotvvmWizard.Nuget.NugetPackage.DotvvmBootstrapPackage.Id);
            var canInstallCoreVersion = canInstallOwinVersion && CanPackageBeInstalled(DotvvmWizard.Nuget.NugetPackage.DotvvmBootstrapFourPackage.Id);
            // True only when neither Bootstrap package is in the project; if either is present,
            // installing is blocked and IsBootstrapInstalled becomes true.
            var canInstallBootstrap = canInstallOwinVersion && canInstallCoreVersion;

            viewModel.IsTrialBootstrapEnabled = item.CanRequestTrial;
            viewModel.IsPurchaseBootstrapEnabled = item.CanPurchase;
            viewModel.IsRenewBootstrapEnabled = item.CanRenew;

            // One value drives all three controls. Install is allowed only with an active trial or
            // license, with no package or feed warning showing, and with no Bootstrap package
            // already installed.
            viewModel.IsInstallBootstrap4Enabled = viewModel.IsInstallBootstrap3Enabled 
              = viewModel.IsBootstrapComboBoxInstallEnabled
              = (item.Status == DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.ActiveTrial || item.Status == DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.ActiveLicense) &&
                !viewModel.IsPackagePanelVisible &&
                !viewModel.IsFeedPanelVisible && canInstallBootstrap;

            viewModel.IsBootstrapInstalled = !canInstallBootstrap;
            viewModel.BootstrapStateMessage = GetStatusMessage(item);

            break;
          case 3:
            var canInstallBusinessPack = CanPackageBeInstalled(DotvvmWizard.Nuget.NugetPackage.DotvvmBusinessPackage.Id);

            viewModel.IsTrialBusinessPackEnabled = item.CanRequestTrial;
            viewModel.IsPurchaseBusinessPackEnabled = item.CanPurchase;
            viewModel.IsRenewBusinessPackEnabled = item.CanRenew;

            // The same rule as for Bootstrap, checked against the single Business Pack package.
            viewModel.IsInstallBusinessPackEnabled =
              viewModel.IsBusinessPackInstallVisible =
                (item.Status == DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.ActiveTrial || item.Status == DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.ActiveLicense) &&
                !viewModel.IsPackagePanelVisible &&
                !viewModel.IsFeedPanelVisible && canInstallBusinessPack;

            viewModel.IsBusinessPackInstalled = !canInstallBusinessPack;
            viewModel.BusinessPackStateMessage = GetStatusMessage(item);
            break;
        }
      }
    }

    private bool CanPackageBeInstalled(string packageName)
    {
      return !this.projectService.CheckIfPackageIsInstalled(this.isCore, packageName);
    }

    /// <summary>
    /// Dates use the current culture's short date pattern "d". An active trial or license without
    /// an expiration date reaches the final return and yields an empty string.
    /// </summary>
    private static string GetStatusMessage(LicenseStatusDTO status)
    {
      switch (status.Status)
      {
        case DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.NoLicense:
          return "";
        case DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.ActiveTrial:
          if (status.ExpirationDate != null)
            return "Trial is active until " + status.ExpirationDate?.ToString("d") + ".";
          break;
        case DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.ExpiredLicense:
        case DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.ExpiredTrial:
          return "Trial is expired.";
        case DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.ActiveLicense:
          if (status.ExpirationDate != null)
            return "License is active until " + status.ExpirationDate?.ToString("d") + ".";
          break;
        case DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.ExpiredLicenseWarning:
        case DotvvmWeb.WebApi.Models.Enums.LicenseStatusType.NotActivated:
          return "License is expired.";
        default:
          return "";
      }
      return "";
    }

    private bool IsVisualStudioDark()
    {
      // Only the Dark theme counts as dark; any other value returns false.
      var checker = this.manageDotvvmService.GetTheme();

      if (checker == Classification.VisualStudioTheme.Dark)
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
      var dotvvmNugetFeed = new DotvvmPrivateNugetFeed(this.sourceRepositoryProvider);

      return dotvvmNugetFeed.IsFeedRegistered();
    }

    private async Task<bool> CheckUserAsync()
    {
      var userName = await this.licenseFacade.GetUserNameAsync();

      // A signed-in user is assumed whenever the facade returns any non-null user name.
      return userName != null;
    }

    private async Task<bool> CheckExtensionLicenseAsync()
    {
      var result = await this.licenseFacade.CheckExtensionLicenseAsync(() =>
      {
        var loginDialog = this.dialogFactory.GetLoginDialog();
        return loginDialog;
      }, false);

      return result;
    }

    /// <summary>
    /// Passing null, or no argument, falls back to the main window.
    /// </summary>
    internal void SetOwner(Window owner = null)
    {
      Owner = owner ?? DialogsHelper.GetMainWindow();
    }

    private void FrameworkElement_OnInitialized(object sender, EventArgs e)
    {
    }

    public void SetWarningVisibility()
    {
      // The warnings area shows when at least one of the four warning panels is visible.
      viewModel.IsWarningsPanelVisible =
        viewModel.IsFeedPanelVisible ||
        viewModel.IsPackagePanelVisible||
        viewModel.IsLicensePanelVisible ||
        viewModel.IsUserPanelVisible;
    }

    private void OnSignIn_Clicked()
    {
      // Runs through the JoinableTaskFactory so the click handler returns right away while the
      // dialog is fetched asynchronously.
      ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
      {
        var dialog = await this.dialogFactory.GetAboutDialogAsync();
        dialog.Show();
        dialog.Activate();
        // Setting Topmost to true and then false brings the non-modal dialog to the front without
        // keeping it above other windows.
        dialog.Topmost = true;
        dialog.Topmost = false;
        dialog.Focus();
        // Once that dialog closes, both refreshes run again so the panels and product flags
        // reflect the new sign-in state.
        dialog.Closed += (sender, args) =>
        {
          ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
          {
            await RefreshVisibilitiesAsync();
            await RefreshLicenseStatusInfoAsync();
          });
        };
      });
    }

    /// <summary>
    /// Does nothing when the feed is already registered or when the login dialog yields no
    /// credentials.
    /// </summary>
    private void OnFixTheIssue_Clicked()
    {
      var dotvvmNugetFeed = new DotvvmPrivateNugetFeed(this.sourceRepositoryProvider);

      if (!dotvvmNugetFeed.IsFeedRegistered())
      {
        var loginDialog = this.dialogFactory.GetLoginDialog();
        loginDialog.SetTryToInstallPrivateFeed(false);
        NetworkCredential credentials = loginDialog.GetCredentials();

        if (credentials != null)
        {
          try
          {
            dotvvmNugetFeed.RegisterFeed(credentials.UserName, credentials.Password);
            // Run blocks the UI thread until the refreshes and SetWarningVisibility finish, so the
            // dialog is updated before the handler returns.
            ThreadHelper.JoinableTaskFactory.Run(async () =>
            {
              await RefreshVisibilitiesAsync();
              await RefreshLicenseStatusInfoAsync();
              this.SetWarningVisibility();
            });
          }
          catch (Exception)
          {
            // Reached when registration or either refresh throws; the user is pointed to the feed
            // documentation instead.
            var url = EnvironmentConfiguration.Instance.GetApiConfig().GetDotvvmPrivateNugetFeedDocumentationUrl();
            var message = string.Format("The DotVVM Private Nuget Feed could not be registered." + "\r\nPlease visit {0} for more info.", url);

            MessageDialog.ShowDialog(message, true, false, "OK", "Close", this);
          }
        }
      }
    }

    private void OnActivateTrial_Clicked()
    {
      // The login dialog is supplied lazily through a callback and is built only if the service
      // invokes it.
      this.manageDotvvmService.TryActivateTrial(Common.Enums.ProductId.Extension, () =>
      {
        var loginDialog = this.dialogFactory.GetLoginDialog();
        return loginDialog;
      });
    }

    private void OnPurchaseLicense_Clicked()
    {
      Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetPurchaseDotvvmUrl());
    }

    private void OnBootstrapTrialClicked(object sender, RoutedEventArgs e)
    {
      this.manageDotvvmService.TryActivateTrial(Common.Enums.ProductId.Bootstrap, () =>
      {
        var loginDialog = this.dialogFactory.GetLoginDialog();
        return loginDialog;
      });
    }

    private void OnBusinessPackTrialClicked(object sender, RoutedEventArgs e)
    {
      this.manageDotvvmService.TryActivateTrial(Common.Enums.ProductId.BusinessPack, () =>
      {
        var loginDialog = this.dialogFactory.GetLoginDialog();
        return loginDialog;
      });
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
      // Both install controls are disabled before the install starts, so no second install can
      // begin; FinishPackageInstallAsync later recomputes them through ParseStatuses.
      viewModel.IsInstallBusinessPackEnabled = false;
      viewModel.IsBootstrapComboBoxInstallEnabled = false;
      this.installDotvvmProductService.InstallBusinessPack(async () =>
      {
        await this.FinishPackageInstallAsync();
      });
    }

    private void OnBootstrapInstallClicked(object sender, RoutedEventArgs e)
    {
      // The handler is wired to a ComboBox, and the selected index is passed on unchanged as the
      // Bootstrap variant.
      var index = ((ComboBox)sender).SelectedIndex;

      // Index 0 starts nothing and leaves the controls enabled.
      if (index == 0)
      {
        return;
      }

      viewModel.IsBootstrapComboBoxInstallEnabled = false;
      viewModel.IsBusinessPackInstallEnabled = false;
      this.installDotvvmProductService.InstallBootstrap(index, isCore, async () =>
      {
        await this.FinishPackageInstallAsync();
      });
    }

    private void OnBusinessPackPurchaseClicked(object sender, RoutedEventArgs e)
    {
      Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetPurchaseBusinessPackUrl());
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
      // Marking the event handled stops WPF from also navigating the hyperlink's own frame.
      e.Handled = true;
    }

    /// <summary>
    /// Reruns the same refresh order as InitializeAsync; SetWarningVisibility is not called here.
    /// </summary>
    private async Task FinishPackageInstallAsync()
    {
      await this.RefreshVisibilitiesAsync();
      await this.RefreshLicenseStatusInfoAsync();
    }
  }
}
