using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Dialogs;

namespace DotVVM.Integration.VisualStudio.Licensing
{
    [Export(typeof(ILoginProvider))]
    internal class LoginProvider : ILoginProvider
    {
        /// <summary>
        /// Login to the license server via a prompt.
        /// </summary>
        public bool RequestLogin()
        {
            // A new dialog on each call; true means the login succeeded.
            var dialog = new LoginDialog();
            return dialog.RequestLogin();
        }
    }
}
