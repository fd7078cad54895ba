/*
 * Wraps an existing extension manager and forwards every member to it, except Uninstall, which
 * first asks a supplied callback whether to go ahead. The callback receives the extension about to
 * be removed. If it returns false, the removal is skipped. A null callback lets the removal
 * through. Events are forwarded by attaching handlers directly to the wrapped manager's events, so
 * subscribers receive whatever the wrapped manager raises. No state is kept beyond the two
 * constructor arguments.
 */
using Microsoft.VisualStudio.ExtensionManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DotVVM.Integration.VisualStudio.VsPackages
{
    /// <summary>
    /// PropertyChanged is supported only by casting the wrapped manager to INotifyPropertyChanged.
    /// The wrapped object must implement that interface, or adding or removing a handler throws
    /// InvalidCastException.
    /// </summary>
    public class FakeVsExtensionManager : IVsExtensionManager, INotifyPropertyChanged
    {
        /// <summary>
        /// Target of all forwarded calls. It is not null-checked, so a null value only shows up as
        /// an exception on the first forwarded call.
        /// </summary>
        private readonly IVsExtensionManager o;
        /// <summary>
        /// Decides per extension whether Uninstall proceeds. True means go ahead, and null is
        /// treated like true.
        /// </summary>
        private readonly Func<IInstalledExtension, bool> updateEvent;

        /// <summary>
        /// Neither argument is validated. Wrapping happens at construction and cannot be changed
        /// afterwards.
        /// </summary>
        public FakeVsExtensionManager(IVsExtensionManager p, Func<IInstalledExtension, bool> updateEvent)
        {
            this.o = p;
            this.updateEvent = updateEvent;
        }

        public bool DidLoadUserExtensions => o.DidLoadUserExtensions;

        public RestartReason RestartRequired => o.RestartRequired;

        /// <summary>
        /// The accessors add and remove handlers on the wrapped manager's event, so this wrapper
        /// never raises the event itself. The sender seen by handlers is whatever the wrapped
        /// manager passes.
        /// </summary>
        public event EventHandler<InstallCompletedEventArgs> InstallCompleted
        {
            add
            {
                o.InstallCompleted += value;
            }

            remove
            {
                o.InstallCompleted -= value;
            }
        }

        public event EventHandler<InstallProgressChangedEventArgs> InstallProgressChanged
        {
            add
            {
                o.InstallProgressChanged += value;
            }

            remove
            {
                o.InstallProgressChanged -= value;
            }
        }

        /// <summary>
        /// The cast runs on every add and remove rather than once, so a wrapped manager without
        /// INotifyPropertyChanged fails at subscription time, not at construction.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                ((INotifyPropertyChanged)o).PropertyChanged += value;
            }

            remove
            {
                ((INotifyPropertyChanged)o).PropertyChanged -= value;
            }
        }

        public void Close()
        {
            o.Close();
        }

        public IExtension CreateExtension(string extensionPath)
        {
            return o.CreateExtension(extensionPath);
        }

        public IInstallableExtension CreateInstallableExtension(string extensionPath)
        {
            return o.CreateInstallableExtension(extensionPath);
        }

        public RestartReason Disable(IInstalledExtension extension)
        {
            return o.Disable(extension);
        }

        public RestartReason Enable(IInstalledExtension extension)
        {
            return o.Enable(extension);
        }

        public IEnumerable<IExtensionReference> FindMissingReferences(IExtension extension)
        {
            return o.FindMissingReferences(extension);
        }

        public IEnumerable<string> GetEnabledExtensionContentLocations(string contentTypeName)
        {
            return o.GetEnabledExtensionContentLocations(contentTypeName);
        }

        public IEnumerable<string> GetEnabledExtensionContentLocations(string contentTypeName, IDictionary<string, string> attributes)
        {
            return o.GetEnabledExtensionContentLocations(contentTypeName, attributes);
        }

        public IEnumerable<IInstalledExtension> GetEnabledExtensions()
        {
            return o.GetEnabledExtensions();
        }

        public IEnumerable<IInstalledExtension> GetEnabledExtensions(string contentTypeName)
        {
            return o.GetEnabledExtensions(contentTypeName);
        }

        public IEnumerable<IInstalledExtension> GetImmediateDependants(IInstalledExtension extension)
        {
            return o.GetImmediateDependants(extension);
        }

        public IInstalledExtension GetInstalledExtension(string identifier)
        {
            return o.GetInstalledExtension(identifier);
        }

        public IEnumerable<IInstalledExtension> GetInstalledExtensions()
        {
            return o.GetInstalledExtensions();
        }

        public long GetLastExtensionsChangedTimestamp()
        {
            return o.GetLastExtensionsChangedTimestamp();
        }

        public RestartReason Install(IInstallableExtension extension, bool perMachine)
        {
            return o.Install(extension, perMachine);
        }

        public void InstallAsync(IInstallableExtension extension, bool perMachine)
        {
            o.InstallAsync(extension, perMachine);
        }

        public void InstallAsync(IInstallableExtension extension, bool perMachine, object userState)
        {
            o.InstallAsync(extension, perMachine, userState);
        }

        public void InstallAsyncCancel(object userState)
        {
            o.InstallAsyncCancel(userState);
        }

        public bool IsInstalled(IExtension extension)
        {
            return o.IsInstalled(extension);
        }

        public void RevertUninstall(IInstalledExtension extension)
        {
            o.RevertUninstall(extension);
        }

        /// <summary>
        /// The out parameter is filled directly by the wrapped manager, so its value on a false
        /// return is whatever that manager sets.
        /// </summary>
        public bool TryGetInstalledExtension(string identifier, out IInstalledExtension result)
        {
            return o.TryGetInstalledExtension(identifier, out result);
        }

        public void Uninstall(IInstalledExtension extension)
        {
            // The null-conditional call yields null when no callback exists, and ?? true turns
            // that into permission. When the callback returns false, nothing is forwarded, so the
            // call returns quietly with no exception.
            if (updateEvent?.Invoke(extension) ?? true)
                o.Uninstall(extension);
        }
    }
}
