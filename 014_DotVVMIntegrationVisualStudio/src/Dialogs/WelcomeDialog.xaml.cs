/*
 * Acts as a welcome window that doubles as a credentials provider: GetCredentials shows it modally
 * above the main window and returns whatever the sign-in path stored. Signing in opens the login
 * dialog owned by this window, keeps its credentials and closes. The free-license path signs out
 * and closes with the credentials left null. The trial and purchase buttons open URLs from the API
 * configuration and leave the window open.
 */
using DotVVM.Integration.VisualStudio.Common.Licensing;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Net;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Configuration;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for WelcomeDialog.xaml
    /// </summary>
    public partial class WelcomeDialog : Window, IDotvvmCredentialsProvider
    {
        /// <summary>
        /// Stays null unless sign-in returns credentials; RequestLogin treats null as no login.
        /// </summary>
        NetworkCredential credentials = null;
        readonly ILicenseFacade licenseFacade;
        readonly DialogFactory dialogFactory;
        public WelcomeDialog(ILicenseFacade licenseFacade, DialogFactory dialogFactory)
        {

            this.licenseFacade = licenseFacade;
            this.dialogFactory = dialogFactory;
            InitializeComponent();

        }


        private void UseFreeLicense_Click(object sender, RoutedEventArgs e)
        {
            this.licenseFacade.SignOut();
            this.Close();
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
            var loginDialog = this.dialogFactory.GetLoginDialog();
            loginDialog.SetOwner(this);
            this.credentials = loginDialog.GetCredentials();
            this.Close();
        }

        public void Dispose()
        {

        }

        public NetworkCredential GetCredentials()
        {
            // Topmost is reset only after ShowDialog returns, that is, once the window has closed.
            this.Topmost = true;
            this.Owner = DialogsHelper.GetMainWindow();
            this.ShowDialog();
            this.Topmost = false;
            return credentials;
        }

		public bool RequestLogin()
		{
			return this.GetCredentials() != null;
		}
	}
}
