using DotVVM.Integration.VisualStudio.Common.Templates;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples
{
    /// <summary>
    /// The options of a new project that the sample templates and the sample generators read.
    /// </summary>
    public class SampleTemplateViewModel : ITemplateViewModel
    {
        public string RootNamespace { get; set; }

        /// <summary>
        /// ASP.NET Core project when set, OWIN project otherwise.
        /// </summary>
        public bool AspNetCore { get; set; }

        /// <summary>
        /// Name of a NetCoreVersion member, e.g. "Net90".
        /// </summary>
        public string AspNetCoreVersion { get; set; }

        /// <summary>
        /// Key of NugetPackage.DotvvmVersionDictionary, e.g. "5.0".
        /// </summary>
        public string DotvvmPackagesVersion { get; set; }

        /// <summary>
        /// Assembly version the OWIN Web.config redirects the framework assemblies to.
        /// </summary>
        public string DotvvmPackagesAssemblyVersion { get; set; }

        public int VisualStudioVersion { get; set; }

        public bool SupportsHotReload { get; set; }

        public bool AddCrud { get; set; }

        public bool AddAuthentication { get; set; }

        public bool AddCookieAuth { get; set; }

        public bool AddAzureAdAuth { get; set; }

        public bool AddjQuery { get; set; }

        public bool AddBootstrap { get; set; }

        public bool AddBootstrapControls { get; set; }

        public bool AddBootstrapFour { get; set; }

        public bool AddBootstrapFourControls { get; set; }

        public bool AddBootstrapFive { get; set; }

        public bool AddBootstrapFiveControls { get; set; }

        public bool AddTailwind { get; set; }

        public bool AddTailwindUi { get; set; }

        public bool AddBusinessPack { get; set; }
    }
}
