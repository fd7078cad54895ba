/*
 * Installs a NuGet package into a Visual Studio project. It first resolves the IVsPackageInstaller
 * MEF export through the global component model service, then calls its InstallPackage inside
 * Retry.Do.
 */
using DotVVM.Integration.VisualStudio.Common.Helpers;
using EnvDTE;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;
using NuGet.VisualStudio;
using System;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget
{
    class NugetInstallerService
    {
        public async Task InstallPackage(Project project, NugetPackage package)
        {
            var installer = await GetNugetInstaller();

            var _nugetPackageInstaller = installer;
            // The final false is the ignoreDependencies argument, so the package's dependencies
            // are installed too. The call is handed to Retry.Do with 500 ms and 10 as its timing
            // and count arguments.
            await new Retry().Do(() => _nugetPackageInstaller.InstallPackage(package.SourceUrl, project, package.Id, package.Version, false),
                TimeSpan.FromMilliseconds(500), 10);
        }

        private static async Task<IVsPackageInstaller> GetNugetInstaller()
        {
            var componentModel = (IComponentModel)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SComponentModel));
            return componentModel.DefaultExportProvider.GetExportedValue<IVsPackageInstaller>();
        }
    }
}
