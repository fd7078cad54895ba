using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Resources;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
    /// <summary>
    /// Shows the extension version, who is signed in (with sign-in / sign-out) and the state of the
    /// extension licence.
    /// </summary>
    public class AboutDialog : Window
    {
        private readonly ILicenseFacade licenseFacade;
        private readonly DialogFactory dialogFactory;

        public AboutDialog(ILicenseFacade licenseFacade, DialogFactory dialogFactory, string userName)
        {
            this.licenseFacade = licenseFacade;
            this.dialogFactory = dialogFactory;

            Title = "About DotVVM for Visual Studio";
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = string.Format(Texts.AboutDialogVersionX, Assembly.GetExecutingAssembly().GetName().Version), Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(CreateUserLine(userName));
            panel.Children.Add(new TextBlock { Text = GetLicenseText(), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) });
            var closeButton = new Button { Content = "Close", IsCancel = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            closeButton.Click += (s, e) => Close();
            panel.Children.Add(closeButton);
            Content = panel;
        }

        private UIElement CreateUserLine(string userName)
        {
            var line = new TextBlock();
            if (userName == null)
            {
                line.Inlines.Add(new Run(Texts.AboutDialogNotSignedIn + " | "));
                var signIn = new Hyperlink(new Run("Sign In"));
                signIn.Click += (s, e) =>
                {
                    var dialog = dialogFactory.GetLoginDialog();
                    dialog.SetOwner(this);
                    dialog.RequestLogin();
                    Close();
                };
                line.Inlines.Add(signIn);
            }
            else
            {
                // The text ends with the "[Sign Out]" link.
                var text = string.Format(Texts.AboutDialogSignedInAsXSignOut, userName);
                var linkStart = text.LastIndexOf('[');
                line.Inlines.Add(new Run(linkStart < 0 ? text : text.Substring(0, linkStart)));
                var signOut = new Hyperlink(new Run("Sign Out"));
                signOut.Click += (s, e) =>
                {
                    licenseFacade.SignOut();
                    Close();
                };
                line.Inlines.Add(signOut);
            }
            return line;
        }

        private string GetLicenseText()
        {
            if (!licenseFacade.IsLicensed)
            {
                return Texts.AboutDialogProductNotLicensed;
            }
            var expiration = licenseFacade.ExtensionExpirationDate;
            if (expiration == null)
            {
                return "";
            }
            return expiration.Value.Date == DateTime.Today
                ? Texts.AboutDialogLicenseExpiresToday
                : string.Format(Texts.AboutDialogLicenseExpiresOnX, expiration.Value.ToString("d"));
        }
    }
}
