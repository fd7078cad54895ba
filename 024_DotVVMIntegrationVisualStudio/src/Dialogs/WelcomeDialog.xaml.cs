/*
 * A window offering free-license, trial, purchase and sign-in choices that also serves as a
 * credentials provider. GetCredentials shows it modally over the main window and returns whatever
 * the sign-in button's LoginDialog produced, or null when the window closed any other way.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using Microsoft.Web.Editor.Composition;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using DotVVM.Integration.VisualStudio.Converters;
using DotVVM.Integration.VisualStudio.Resources;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
	/// <summary>
	/// Interaction logic for WelcomeDialog.xaml
	/// </summary>
	public partial class WelcomeDialog : Window, IDotvvmCredentialsProvider
	{
        private NetworkCredential credentials;
        private readonly ILicenseFacade licenseFacade;

        public WelcomeDialog()
        {
            InitializeComponent();
            this.licenseFacade = ComponentLocator<ILicenseFacade>.Import();
        }

        private void Header_OnInitialized(object sender, EventArgs e)
        {
            Header.Source = (BitmapImage) new ResourceImageConverter().Convert(global::DotVVM.Integration.VisualStudio.Resources.Resources.dotvvm, null, null, null);
        }

        private void UseFreeLicense_Click(object sender, RoutedEventArgs e) {
            // Signs out and closes without setting credentials, so GetCredentials returns null and
            // RequestLogin returns false.
            licenseFacade.SignOut();
            Close();
        }

        private void GetTrialButton_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetCreateTrialAccountUrl());
        }

        private void PurchaseButton_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(EnvironmentConfiguration.Instance.GetApiConfig().GetPurchaseDotvvmForVisualStudioUrl());
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new LoginDialog();
            dlg.SetOwner(this);
            // Stored before Close so that GetCredentials can return it once ShowDialog comes back.
            this.credentials = dlg.GetCredentials();
            this.Close();
        }

        public void Dispose()
        {
        }

        public NetworkCredential GetCredentials()
        {
            // Topmost is kept on only while the modal window is open.
            this.Topmost = true;
            this.Owner = DialogsHelper.GetMainWindow();
            this.ShowDialog();
            this.Topmost = false;

            return credentials;
        }

        /// <summary>
        /// True only when the sign-in path yielded non-null credentials.
        /// </summary>
        public bool RequestLogin() => GetCredentials() != null;
    }
}
