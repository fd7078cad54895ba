/*
 * Holds the state the Manage DotVVM dialog binds to: link targets, two status messages, the DotVVM
 * version text, a theme flag, which of five panels are visible, and which trial, purchase, renew
 * and install actions are enabled or shown. Every property except the four commands writes its
 * backing field and then calls NotifyPropChange. There is no check whether the value actually
 * changed, so assigning an equal value still notifies. No property is computed from another, so
 * whoever fills the model must keep related flags consistent.
 */
using System.Windows.Input;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;

namespace DotVVM.Integration.VisualStudio.VSShared.Menu.Dialogs
{
    /// <summary>
    /// State of the Manage DotVVM dialog; every change is announced, so the bound panels and
    /// buttons follow it.
    /// </summary>
    public class ManageDotvvmDialogViewModel : PropertyChangedBase
    {
        /// <summary>
        /// The four commands are plain auto-properties that raise no notification. A command
        /// replaced after the view has bound leaves the binding on the old one, so assign them
        /// before the dialog is shown.
        /// </summary>
        public ICommand SignInCommand { get; set; }
        public ICommand FixNugetCommand { get; set; }
        public ICommand ActivateExtensionTrialCommand { get; set; }
        public ICommand PurchaseExtensionCommand { get; set; }

        /// <summary>
        /// Link targets are stored exactly as given; nothing here checks, trims or normalizes them,
        /// and null or empty is accepted.
        /// </summary>
        private string signUpHyperLinkPath;
        public string SignUpHyperLinkPath
        {
            get => signUpHyperLinkPath;
            set { signUpHyperLinkPath = value; NotifyPropChange(); }
        }

        private string privateNugetFeedHyperLinkPath;
        public string PrivateNugetFeedHyperLinkPath
        {
            get => privateNugetFeedHyperLinkPath;
            set { privateNugetFeedHyperLinkPath = value; NotifyPropChange(); }
        }

        private string addDotvvmPackageHyperLinkPath;
        public string AddDotvvmPackageHyperLinkPath
        {
            get => addDotvvmPackageHyperLinkPath;
            set { addDotvvmPackageHyperLinkPath = value; NotifyPropChange(); }
        }

        /// <summary>
        /// Each set replaces the whole message and notifies, so building a message in several
        /// assignments notifies once per assignment.
        /// </summary>
        private string bootstrapStateMessage;
        public string BootstrapStateMessage
        {
            get => bootstrapStateMessage;
            set { bootstrapStateMessage = value; NotifyPropChange(); }
        }

        private string businessPackStateMessage;
        public string BusinessPackStateMessage
        {
            get => businessPackStateMessage;
            set { businessPackStateMessage = value; NotifyPropChange(); }
        }

        /// <summary>
        /// Kept as text and never parsed, so whatever version format the caller supplies is shown
        /// unchanged.
        /// </summary>
        private string dotvvmVersion;
        public string DotvvmVersion
        {
            get => dotvvmVersion;
            set { dotvvmVersion = value; NotifyPropChange(); }
        }

        /// <summary>
        /// Not read from the IDE here; it changes only when a caller sets it.
        /// </summary>
        private bool isDarkTheme;
        public bool IsDarkTheme
        {
            get => isDarkTheme;
            set { isDarkTheme = value; NotifyPropChange(); }
        }

        /// <summary>
        /// The five panel flags are independent fields. Making one visible hides none of the
        /// others, so switching panels means clearing the previous flag too.
        /// </summary>
        private bool isWarningsPanelVisible;
        public bool IsWarningsPanelVisible
        {
            get => isWarningsPanelVisible;
            set { isWarningsPanelVisible = value; NotifyPropChange(); }
        }

        private bool isPackagePanelVisible;
        public bool IsPackagePanelVisible
        {
            get => isPackagePanelVisible;
            set { isPackagePanelVisible = value; NotifyPropChange(); }
        }

        private bool isUserPanelVisible;
        public bool IsUserPanelVisible
        {
            get => isUserPanelVisible;
            set { isUserPanelVisible = value; NotifyPropChange(); }
        }

        private bool isFeedPanelVisible;
        public bool IsFeedPanelVisible
        {
            get => isFeedPanelVisible;
            set { isFeedPanelVisible = value; NotifyPropChange(); }
        }

        private bool isLicensePanelVisible;
        public bool IsLicensePanelVisible
        {
            get => isLicensePanelVisible;
            set { isLicensePanelVisible = value; NotifyPropChange(); }
        }

        /// <summary>
        /// Trial and purchase flags are separate for the extension and for each product; enabling
        /// one never disables the other.
        /// </summary>
        private bool isTrialExtensionEnabled;
        public bool IsTrialExtensionEnabled
        {
            get => isTrialExtensionEnabled;
            set { isTrialExtensionEnabled = value; NotifyPropChange(); }
        }

        private bool isPurchaseExtensionEnabled;
        public bool IsPurchaseExtensionEnabled
        {
            get => isPurchaseExtensionEnabled;
            set { isPurchaseExtensionEnabled = value; NotifyPropChange(); }
        }

        private bool isTrialBootstrapEnabled;
        public bool IsTrialBootstrapEnabled
        {
            get => isTrialBootstrapEnabled;
            set { isTrialBootstrapEnabled = value; NotifyPropChange(); }
        }

        private bool isPurchaseBootstrapEnabled;
        public bool IsPurchaseBootstrapEnabled
        {
            get => isPurchaseBootstrapEnabled;
            set { isPurchaseBootstrapEnabled = value; NotifyPropChange(); }
        }

        private bool isRenewBootstrapEnabled;
        public bool IsRenewBootstrapEnabled
        {
            get => isRenewBootstrapEnabled;
            set { isRenewBootstrapEnabled = value; NotifyPropChange(); }
        }

        /// <summary>
        /// IsInstallBootstrap3Enabled, IsInstallBootstrap4Enabled and
        /// IsBootstrapComboBoxInstallEnabled are three separate fields; none follows from the
        /// others or from IsBootstrapInstalled.
        /// </summary>
        private bool isInstallBootstrap3Enabled;
        public bool IsInstallBootstrap3Enabled
        {
            get => isInstallBootstrap3Enabled;
            set { isInstallBootstrap3Enabled = value; NotifyPropChange(); }
        }

        private bool isInstallBootstrap4Enabled;
        public bool IsInstallBootstrap4Enabled
        {
            get => isInstallBootstrap4Enabled;
            set { isInstallBootstrap4Enabled = value; NotifyPropChange(); }
        }

        private bool isBootstrapComboBoxInstallEnabled;
        public bool IsBootstrapComboBoxInstallEnabled
        {
            get => isBootstrapComboBoxInstallEnabled;
            set { isBootstrapComboBoxInstallEnabled = value; NotifyPropChange(); }
        }

        private bool isBootstrapInstalled;
        public bool IsBootstrapInstalled
        {
            get => isBootstrapInstalled;
            set { isBootstrapInstalled = value; NotifyPropChange(); }
        }

        private bool isTrialBusinessPackEnabled;
        public bool IsTrialBusinessPackEnabled
        {
            get => isTrialBusinessPackEnabled;
            set { isTrialBusinessPackEnabled = value; NotifyPropChange(); }
        }

        private bool isPurchaseBusinessPackEnabled;
        public bool IsPurchaseBusinessPackEnabled
        {
            get => isPurchaseBusinessPackEnabled;
            set { isPurchaseBusinessPackEnabled = value; NotifyPropChange(); }
        }

        private bool isRenewBusinessPackEnabled;
        public bool IsRenewBusinessPackEnabled
        {
            get => isRenewBusinessPackEnabled;
            set { isRenewBusinessPackEnabled = value; NotifyPropChange(); }
        }

        /// <summary>
        /// IsInstallBusinessPackEnabled and IsBusinessPackInstallEnabled are different properties
        /// with separate fields. A binding to the wrong one still compiles and runs, but it follows
        /// the other flag.
        /// </summary>
        private bool isInstallBusinessPackEnabled;
        public bool IsInstallBusinessPackEnabled
        {
            get => isInstallBusinessPackEnabled;
            set { isInstallBusinessPackEnabled = value; NotifyPropChange(); }
        }

        private bool isBusinessPackInstallVisible;
        public bool IsBusinessPackInstallVisible
        {
            get => isBusinessPackInstallVisible;
            set { isBusinessPackInstallVisible = value; NotifyPropChange(); }
        }

        private bool isBusinessPackInstallEnabled;
        public bool IsBusinessPackInstallEnabled
        {
            get => isBusinessPackInstallEnabled;
            set { isBusinessPackInstallEnabled = value; NotifyPropChange(); }
        }

        /// <summary>
        /// Like IsBootstrapInstalled, this is stored rather than derived, so it keeps its last set
        /// value even when the enable flags change.
        /// </summary>
        private bool isBusinessPackInstalled;
        public bool IsBusinessPackInstalled
        {
            get => isBusinessPackInstalled;
            set { isBusinessPackInstalled = value; NotifyPropChange(); }
        }
    }
}
