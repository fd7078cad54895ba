using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using Microsoft.VisualStudio.Shell;
using NuGet.Protocol.Core.Types;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
    /// <summary>
    /// Creates the package's licensing dialogs with the services they need. Every call returns a
    /// new window.
    /// </summary>
    [Export]
    public class DialogFactory
    {
        private readonly ILicenseFacade licenseFacade;

        [Import(AllowDefault = true)]
        public ISourceRepositoryProvider SourceRepositoryProvider { get; set; }

        [ImportingConstructor]
        public DialogFactory(ILicenseFacade licenseFacade)
        {
            this.licenseFacade = licenseFacade;
        }

        public LoginDialog GetLoginDialog()
        {
            return new LoginDialog(licenseFacade, SourceRepositoryProvider);
        }

        /// <summary>
        /// The licence is checked first (without asking for a sign-in), so the dialog shows the
        /// current state.
        /// </summary>
        public async Task<AboutDialog> GetAboutDialogAsync()
        {
            await licenseFacade.CheckExtensionLicenseAsync(GetLoginDialog);
            var userName = await licenseFacade.GetUserNameAsync();
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            return new AboutDialog(licenseFacade, this, userName);
        }
    }
}
