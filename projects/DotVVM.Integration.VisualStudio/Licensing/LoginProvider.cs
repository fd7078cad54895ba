/*
 * Implements ILoginProvider for LicenseFacade's forced-login checks by opening a login dialog from
 * the imported DialogFactory.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Dialogs;
using DotvvmWeb.WebApi.Models.Licensing;

namespace DotVVM.Integration.VisualStudio.Licensing
{
    [Export(typeof(ILoginProvider))]
    class LoginProvider : ILoginProvider
    {
        private DialogFactory dialogFactory;

        [ImportingConstructor]
        private LoginProvider(DialogFactory dialogFactory)
        {
            this.dialogFactory = dialogFactory;
        }

        /// <summary>
        /// Gets a new dialog for each call. A false result makes LicenseFacade abandon the
        /// forced-login request.
        /// </summary>
        public bool RequestLogin()
        {
            return this.dialogFactory.GetLoginDialog().RequestLogin();
        }
    }
}
