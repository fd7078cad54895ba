/*
 * Merges the Visual Studio installations found by a fixed list of version-specific providers into
 * one sorted list, and sends each later per-installation request to the provider that reported
 * that installation. GetInstalledVersions fills a dictionary from each reported installation to
 * its provider on its first call and reuses it afterwards. It must therefore run before
 * GetRequirements, GetInstallExecutor or GetUninstallExecutor, which all look the installation up
 * in that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.Common.Data;
using DotVVM.Integration.VisualStudio.Installer.Executors;
using DotVVM.Integration.VisualStudio.Installer.Logging;
using DotVVM.Integration.VisualStudio.Installer.ViewModels;

namespace DotVVM.Integration.VisualStudio.Installer.Providers
{
    public class AggregateVisualStudioInstallationProvider : IVisualStudioInstallationProvider
    {
        /// <summary>
        /// Shared by every aggregate instance because it is static, and queried in array order.
        /// </summary>
        private static readonly IVisualStudioInstallationProvider[] providers = {
            new VS2015InstallationProvider(),
            new VS2017InstallationProvider()
        };

        private Dictionary<VisualStudioVersionInfo, IVisualStudioInstallationProvider> cachedVersions;

        public IEnumerable<VisualStudioVersionInfo> GetInstalledVersions()
        {
            // Built once per instance, so installations added or removed later are not seen until
            // a new aggregate is created.
            if (cachedVersions == null)
            {
                cachedVersions = new Dictionary<VisualStudioVersionInfo, IVisualStudioInstallationProvider>();
                foreach (var provider in providers)
                {
                    try
                    {
                        foreach (var version in provider.GetInstalledVersions())
                        {
                            // An installation reported again overwrites the earlier entry, so the
                            // later provider in the array owns it.
                            cachedVersions[version] = provider;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing provider is logged and skipped, so the remaining providers
                        // still contribute their installations.
                        Diagnostics.LogLocally($"Cannot retrieve installed versions from {provider.GetType()}!");
                        Diagnostics.TrackException(ex, ex.HResult, ex.Message, null, null);
                    }
                }
            }
            // Sorted by the version string, so "14.0" entries come before "15.0" ones.
            return cachedVersions.Keys.OrderBy(v => v.Version);
        }

        public IEnumerable<InstalledProgramRequirement> GetRequirements(VisualStudioVersionInfo version)
        {
            var provider = cachedVersions[version];
            try
            {
                return provider.GetRequirements(version);
            }
            catch (Exception ex)
            {
                Diagnostics.LogLocally($"Cannot retrieve requirements from {provider.GetType()}!");
                Diagnostics.TrackException(ex, ex.HResult, ex.Message, null, null);
                // Rethrown after logging so the caller still sees the failure.
                throw;
            }
        }

        public ExecutorBase GetInstallExecutor(VisualStudioVersionInfo version, Version extensionVersion)
        {
            return cachedVersions[version].GetInstallExecutor(version, extensionVersion);
        }

        public ExecutorBase GetUninstallExecutor(VisualStudioVersionInfo version, Version extensionVersion)
        {
            return cachedVersions[version].GetUninstallExecutor(version, extensionVersion);
        }
    }
}
