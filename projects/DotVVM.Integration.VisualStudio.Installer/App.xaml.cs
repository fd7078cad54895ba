using System.Windows;

namespace DotVVM.Integration.VisualStudio.Installer
{
    /// <summary>
    /// The installer's WPF application; the InstallerBootstrapper in its resources does the start-up.
    /// </summary>
    public partial class App : Application
    {
    }
}
