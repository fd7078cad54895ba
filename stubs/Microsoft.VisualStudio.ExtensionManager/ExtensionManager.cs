// Stand-in for Visual Studio's extension manager (Microsoft.VisualStudio.ExtensionManager): the contracts the package
// wraps and the manager window it looks for. Nothing here installs anything.
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.ExtensionManager
{
    [Flags]
    public enum RestartReason
    {
        None = 0,
        PendingInstall = 1,
        PendingUninstall = 2,
        PendingEnable = 4,
        PendingDisable = 8
    }

    /// <summary>An extension package (the package only passes these on).</summary>
    public interface IExtension { }
    public interface IExtensionReference { }
    public interface IInstallableExtension : IExtension { }
    public interface IInstalledExtension : IExtension { }

    public class InstallCompletedEventArgs : EventArgs
    {
        public InstallCompletedEventArgs(IInstallableExtension extension, Exception error, object userState)
        {
            Extension = extension;
            Error = error;
            UserState = userState;
        }

        public IInstallableExtension Extension { get; }
        public Exception Error { get; }
        public object UserState { get; }
    }

    public class InstallProgressChangedEventArgs : EventArgs
    {
        public InstallProgressChangedEventArgs(int progressPercentage, object userState)
        {
            ProgressPercentage = progressPercentage;
            UserState = userState;
        }

        public int ProgressPercentage { get; }
        public object UserState { get; }
    }

    public interface IVsExtensionManager
    {
        bool DidLoadUserExtensions { get; }
        RestartReason RestartRequired { get; }
        event EventHandler<InstallCompletedEventArgs> InstallCompleted;
        event EventHandler<InstallProgressChangedEventArgs> InstallProgressChanged;
        void Close();
        IExtension CreateExtension(string extensionPath);
        IInstallableExtension CreateInstallableExtension(string extensionPath);
        RestartReason Disable(IInstalledExtension extension);
        RestartReason Enable(IInstalledExtension extension);
        IEnumerable<IExtensionReference> FindMissingReferences(IExtension extension);
        IEnumerable<string> GetEnabledExtensionContentLocations(string contentTypeName);
        IEnumerable<string> GetEnabledExtensionContentLocations(string contentTypeName, IDictionary<string, string> attributes);
        IEnumerable<IInstalledExtension> GetEnabledExtensions();
        IEnumerable<IInstalledExtension> GetEnabledExtensions(string contentTypeName);
        IEnumerable<IInstalledExtension> GetImmediateDependants(IInstalledExtension extension);
        IInstalledExtension GetInstalledExtension(string identifier);
        IEnumerable<IInstalledExtension> GetInstalledExtensions();
        long GetLastExtensionsChangedTimestamp();
        RestartReason Install(IInstallableExtension extension, bool perMachine);
        void InstallAsync(IInstallableExtension extension, bool perMachine);
        void InstallAsync(IInstallableExtension extension, bool perMachine, object userState);
        void InstallAsyncCancel(object userState);
        bool IsInstalled(IExtension extension);
        void RevertUninstall(IInstalledExtension extension);
        bool TryGetInstalledExtension(string identifier, out IInstalledExtension result);
        void Uninstall(IInstalledExtension extension);
    }
}

namespace Microsoft.VisualStudio.ExtensionManager.UI
{
    /// <summary>The list of installed extensions shown in the manager window; it holds the manager it acts through.</summary>
    public class InstalledExtensionsProvider
    {
        private IVsExtensionManager _extensionManager;
        public InstalledExtensionsProvider(IVsExtensionManager extensionManager) { _extensionManager = extensionManager; }
        public IVsExtensionManager ExtensionManager => _extensionManager;
    }

    /// <summary>Visual Studio's extension manager window.</summary>
    public class ExtensionManagerWindow : System.Windows.Window
    {
        private readonly InstalledExtensionsProvider installedProvider;
        /// <summary>
        /// No content is set, so this window is blank in the stub, unlike Visual Studio's manager
        /// window, which shows its extension lists.
        /// </summary>
        public ExtensionManagerWindow(IVsExtensionManager extensionManager) { installedProvider = new InstalledExtensionsProvider(extensionManager); }
    }
}
