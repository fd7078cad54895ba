/*
 * Finds installed Visual Studio versions and, for a chosen version, lists its program requirements
 * and supplies executors that install or uninstall a given extension version. The installer's
 * container resolves it to the aggregate provider as a singleton.
 */
using System;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.Common.Data;
using DotVVM.Integration.VisualStudio.Installer.Executors;
using DotVVM.Integration.VisualStudio.Installer.ViewModels;

namespace DotVVM.Integration.VisualStudio.Installer.Providers
{
    public interface IVisualStudioInstallationProvider
    {
        IEnumerable<VisualStudioVersionInfo> GetInstalledVersions();
        IEnumerable<InstalledProgramRequirement> GetRequirements(VisualStudioVersionInfo version);
        ExecutorBase GetInstallExecutor(VisualStudioVersionInfo version, Version extensionVersion);
        ExecutorBase GetUninstallExecutor(VisualStudioVersionInfo version, Version extensionVersion);
    }
}
