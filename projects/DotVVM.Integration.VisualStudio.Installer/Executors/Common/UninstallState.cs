/*
 * Uninstall-specific state type.
 */
namespace DotVVM.Integration.VisualStudio.Installer.Executors.Common
{
    public class UninstallState : CommonState
    {
    }
}
