/*
 * A welcome window offering four choices: use the free license, open the trial or purchase pages
 * in a browser, or sign in. It also serves as a credentials and login provider. GetCredentials
 * shows it modally and returns whatever the sign-in path stored. Any other way of closing leaves
 * the result as it was, null unless an earlier sign-in set it.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using Window = System.Windows.Window;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
    public partial class WelcomeDialog : Window, IDotvvmCredentialsProvider, ILoginProvider
    {
        private NetworkCredential credentials;
        private readonly ILicenseFacade licenseFacade;
        private readonly DialogFactory dialogFactory;

        public WelcomeDialog(ILicenseFacade licenseFacade, DialogFactory dialogFactory)
        {
            this.licenseFacade = licenseFacade;
            this.dialogFactory = dialogFactory;
            InitializeComponent();
        }

        private void Header_OnInitialized(object sender, EventArgs e)
        {
            Header.Source = (BitmapImage) new Converters.ResourceImageConverter().Convert(DotVVM.Integration.VisualStudio.Resources.Resources.dotvvm, null, null, null);
        }

        private void UseFreeLicense_Click(object sender, RoutedEventArgs e)
        {
            // Signs out and closes without touching credentials, so GetCredentials returns the
            // previous value.
            licenseFacade.SignOut();
            Close();
        }

        private void GetTrialButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetCreateTrialAccountUrl());
        }

        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetPurchaseDotvvmForVisualStudioUrl());
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = dialogFactory.GetLoginDialog();
            dialog.SetOwner(this);
            // The login dialog blocks until it finishes, and its result, null included, is stored
            // before this window closes.
            credentials = dialog.GetCredentials();
            Close();
        }

        public void Dispose() { }

        public NetworkCredential GetCredentials()
        {
            // Topmost stays set only while the modal window is open, then is cleared.
            Topmost = true;
            Owner = DialogsHelper.GetMainWindow();
            this.ShowDialog();
            Topmost = false;
            return credentials;
        }

        /// <summary>
        /// True only when the welcome window produced non-null credentials.
        /// </summary>
        public bool RequestLogin() => GetCredentials() != null;
    }
}
