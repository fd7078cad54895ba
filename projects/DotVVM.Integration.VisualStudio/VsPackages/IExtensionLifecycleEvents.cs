/*
 * Lifecycle hook called with an installed extension on uninstall, returning a bool.
 */
using Microsoft.VisualStudio.ExtensionManager;

namespace DotVVM.Integration.VisualStudio.VsPackages
{
    public interface IExtensionLifecycleEvents
    {
        bool Uninstall(IInstalledExtension extension);
    }
}
