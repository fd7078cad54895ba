/*
 * Builds the NuGet and LibMan dependency lists for an ASP.NET Core DotVVM sample from the options
 * chosen in SampleTemplateViewModel. DotVVM packages come from the entry for the selected DotVVM
 * version. Framework packages such as Entity Framework Core and OpenID Connect are looked up by
 * the selected ASP.NET Core version. Client libraries are delivered through LibMan rather than
 * NuGet. The file templates themselves are produced by the base class from the AspNetCore
 * templates namespace.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Libman;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Samples.Base;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Dialogs;
using NetCoreVersion = DotVVM.Integration.VisualStudio.DotvvmWizard.Dialogs.NetCoreVersion;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Samples
{
    public class AspNetCoreSampleGenerator : BaseSampleGenerator
    {
        public override ProjectDependencies GetDependencies(SampleTemplateViewModel templateViewModel)
        {
            var nugetPackages = new List<NugetPackage>();
            var referencedAssemblies = new List<string>();
            var libmanPackages = new List<LibmanPackage>();
            // Every Get*Package call below draws from this per-version entry, so all DotVVM
            // packages of one sample share the chosen DotVVM version.
            var dotvvmPackagesVersion = NugetPackage.DotvvmVersionDictionary[templateViewModel.DotvvmPackagesVersion];

            nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmFrameworkAspNetCorePackage());

            // Enum.Parse throws if AspNetCoreVersion is not a name of NetCoreVersion. The parsed
            // value selects the row of PackageVersionDictionary used for the framework packages.
            var aspNetCoreVersion = (NetCoreVersion)System.Enum.Parse(typeof(NetCoreVersion), templateViewModel.AspNetCoreVersion);

            if (templateViewModel.AddjQuery)
            {
                libmanPackages.Add(LibmanPackage.jQuery);
            }

            if (templateViewModel.AddBootstrap)
            {
                libmanPackages.Add(LibmanPackage.Bootstrap);
            }

            // The plain Bootstrap 4 library is added through LibMan only when the Bootstrap 4
            // controls package is not selected. The same rule holds for Bootstrap 5 below.
            if (templateViewModel.AddBootstrapFour && !templateViewModel.AddBootstrapFourControls)
            {
                libmanPackages.Add(LibmanPackage.BootstrapFour);
            }

            if (templateViewModel.AddBootstrapFive && !templateViewModel.AddBootstrapFiveControls)
            {
                libmanPackages.Add(LibmanPackage.BootstrapFive);
            }

            // azure ad auth
            if (templateViewModel.AddAzureAdAuth)
            {
                var openIdConnect = NugetPackage.PackageVersionDictionary[aspNetCoreVersion][NugetPackageEnum.AspNetCoreAuthenticationOpenIdConnect];
                nugetPackages.Add(openIdConnect);
            }

            // authentication
            if (templateViewModel.AddCrud || templateViewModel.AddAuthentication)
            {
                var efCore = NugetPackage.PackageVersionDictionary[aspNetCoreVersion][NugetPackageEnum.AspNetCoreEntityFrameworkCore];
                var efCoreSqlServer = NugetPackage.PackageVersionDictionary[aspNetCoreVersion][NugetPackageEnum.AspNetCoreEntityFrameworkCoreIdentitySqlServer];

                nugetPackages.Add(efCore);
                nugetPackages.Add(efCoreSqlServer);
            }

            if (templateViewModel.AddAuthentication)
            {
                var efCoreIdentity = NugetPackage.PackageVersionDictionary[aspNetCoreVersion][NugetPackageEnum.AspNetCoreEntityFrameworkCoreIdentity];
                nugetPackages.Add(efCoreIdentity);
            }

            if (templateViewModel.AddBootstrapControls)
            {
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmBootstrapPackage());
            }

            if (templateViewModel.AddBootstrapFourControls)
            {
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmBootstrapFourPackage());
            }

            if (templateViewModel.AddBootstrapFiveControls)
            {
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmBootstrapFivePackage());
            }

            if (templateViewModel.AddBusinessPack)
            {
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmBusinessPackPackage());
            }

            if (templateViewModel.AddTailwindUi)
            {
                var tailwindUiPackage = dotvvmPackagesVersion.GetDotvvmTailwindUiPackage();
                // A null result from the getter means no package is added for this option.
                if (tailwindUiPackage != null)
                {
                    nugetPackages.Add(tailwindUiPackage);
                }
            }

            if (templateViewModel.SupportsHotReload)
            {
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmHotReloadAspNetCorePackage());
            }

            // The LibraryManager build package is added only when at least one client library was
            // chosen. referencedAssemblies stays empty for this platform.
            if (libmanPackages.Any())
            {
                nugetPackages.Add(NugetPackage.MicrosoftWebLibraryManagerBuild);
            }

            return new ProjectDependencies
            {
                NugetPackages = nugetPackages,
                ReferencedAssemblies = referencedAssemblies,
                LibmanPackages = libmanPackages
            };
        }

        protected override string SpecificTemplatesNamespace { get; } = "DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore";
    }
}
