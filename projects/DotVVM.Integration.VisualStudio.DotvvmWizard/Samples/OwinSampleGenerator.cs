/*
 * Builds the NuGet packages and assembly references for an OWIN DotVVM sample from the wizard
 * options. Unlike the ASP.NET Core generator, client libraries such as jQuery and Bootstrap come
 * as NuGet packages and no LibMan list is produced. Several branches add the same package, and the
 * final Distinct collapses these repeats. Templates are taken from the Owin namespace by the base
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Samples.Base;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Samples
{
    public class OwinSampleGenerator : BaseSampleGenerator
    {
        public override ProjectDependencies GetDependencies(SampleTemplateViewModel templateViewModel)
        {
            var nugetPackages = new List<NugetPackage>();
            var referencedAssemblies = new List<string>();

            var dotvvmPackagesVersion = NugetPackage.DotvvmVersionDictionary[templateViewModel.DotvvmPackagesVersion];

            // auth
            if (templateViewModel.AddCookieAuth)
            {
                nugetPackages.Add(NugetPackage.MicrosoftAspNetIdentityCore);
                nugetPackages.Add(NugetPackage.OwinCookiesAuthentication);
            }
            else if (templateViewModel.AddAzureAdAuth)
            {
                nugetPackages.Add(NugetPackage.MicrosoftAspNetIdentityCore);
                nugetPackages.Add(NugetPackage.OwinCookiesAuthentication);
                nugetPackages.Add(NugetPackage.OwinOpenIdConnect);
                nugetPackages.Add(NugetPackage.SystemIdentityModelTokensJwt);
                nugetPackages.Add(NugetPackage.MicrosoftIdentityModelTokens);
                nugetPackages.Add(NugetPackage.MicrosoftIdentityModelAbstractions);
                nugetPackages.Add(NugetPackage.MicrosoftIdentityModelLogging);
                nugetPackages.Add(NugetPackage.MicrosoftIdentityModelJsonWebTokens);
                nugetPackages.Add(NugetPackage.MicrosoftIdentityModelProtocols);
                nugetPackages.Add(NugetPackage.MicrosoftIdentityModelProtocolsOpenIdConnect);
                nugetPackages.Add(NugetPackage.SystemTextEncoding);
                nugetPackages.Add(NugetPackage.SystemTextEncodingsWeb);
                nugetPackages.Add(NugetPackage.SystemTextJson);
                nugetPackages.Add(NugetPackage.MicrosoftBclAsyncInterfaces);
                referencedAssemblies.Add("System.Configuration");
            }

            if (templateViewModel.AddCrud)
            {
                nugetPackages.Add(NugetPackage.EntityFramework);
            }

            // Authentication repeats packages already added by the auth and CRUD branches; these
            // duplicates stay in the list until the Distinct at the end.
            if (templateViewModel.AddAuthentication)
            {
                nugetPackages.Add(NugetPackage.OwinCookiesAuthentication);
                nugetPackages.Add(NugetPackage.EntityFramework);
                nugetPackages.Add(NugetPackage.MicrosoftAspNetIdentityCore);
                nugetPackages.Add(NugetPackage.MicrosoftAspNetIdentityEntityFramework);
            }


            if (templateViewModel.AddBootstrap)
            {
                nugetPackages.Add(NugetPackage.Bootstrap);
            }

            // Plain Bootstrap 4 and 5 packages are skipped when their matching controls package is
            // chosen.
            if (templateViewModel.AddBootstrapFour && !templateViewModel.AddBootstrapFourControls)
            {
                nugetPackages.Add(NugetPackage.BootstrapFour);
            }

            if (templateViewModel.AddBootstrapFive && !templateViewModel.AddBootstrapFiveControls)
            {
                nugetPackages.Add(NugetPackage.BootstrapFive);
            }

            if (templateViewModel.AddjQuery)
            {
                nugetPackages.Add(NugetPackage.jQuery);
            }

            // Each DotVVM controls package is paired with jQuery, so jQuery can be added up to
            // five times. For example, with AddjQuery, AddBootstrapControls and AddBusinessPack
            // all set, it appears three times before deduplication.
            if (templateViewModel.AddBootstrapControls)
            {
                nugetPackages.Add(NugetPackage.jQuery);
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmBootstrapPackage());
            }

            if (templateViewModel.AddBootstrapFourControls)
            {
                nugetPackages.Add(NugetPackage.jQuery);
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmBootstrapFourPackage());
            }

            if (templateViewModel.AddBootstrapFiveControls)
            {
                nugetPackages.Add(NugetPackage.jQuery);
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmBootstrapFivePackage());
            }

            if (templateViewModel.AddBusinessPack)
            {
                nugetPackages.Add(NugetPackage.jQuery);
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmBusinessPackPackage());
            }

            // Hot reload adds both the core DotVVM hot reload package and its OWIN integration,
            // each taken from the selected DotVVM version.
            if (templateViewModel.SupportsHotReload)
            {
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmHotReloadPackage());
                nugetPackages.Add(dotvvmPackagesVersion.GetDotvvmHotReloadOwinPackage());
            }

            return new ProjectDependencies
            {
                NugetPackages = nugetPackages.Distinct().ToList(),
                ReferencedAssemblies = referencedAssemblies,
            };
        }

        protected override string SpecificTemplatesNamespace { get; } = "DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin";
    }
}
