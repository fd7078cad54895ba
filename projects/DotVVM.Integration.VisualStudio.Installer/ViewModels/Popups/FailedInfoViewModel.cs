/*
 * Popup screen that shows an InstallationResult assigned by its opener and closes itself
 * asynchronously when Ok is invoked.
 */
using Caliburn.Micro;
using DotVVM.Integration.VisualStudio.Installer.Data;

namespace DotVVM.Integration.VisualStudio.Installer.ViewModels.Popups
{
    public class FailedInfoViewModel : Screen
    {
        public InstallationResult InstallationResult { get; set; }

        public void Ok()
        {
            TryCloseAsync();
        }
    }
}
