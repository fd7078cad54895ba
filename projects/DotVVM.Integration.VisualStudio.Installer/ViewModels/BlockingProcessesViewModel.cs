using DotVVM.Integration.VisualStudio.Installer.Base;

namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    /// <summary>
    /// Registered in the container and injected into MainViewModel; no step of the wizard shows it or calls a member of it
    /// (running Visual Studio instances are handled by MainViewModel.EnsureVisualStudioNotRunning).
    /// </summary>
    public class BlockingProcessesViewModel : ViewModelBase
    {
    }
}
