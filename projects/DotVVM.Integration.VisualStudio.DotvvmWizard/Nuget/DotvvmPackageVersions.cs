namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget
{
    /// <summary>
    /// The versions of the framework packages that go together with one DotVVM version (a value of
    /// NugetPackage.DotvvmVersionDictionary), and the packages built from them.
    /// </summary>
    public class DotvvmPackageVersions
    {
        public string Framework { get; set; }
        public string Bootstrap3 { get; set; }
        public string Bootstrap4 { get; set; }
        public string Bootstrap5 { get; set; }
        public string BusinessPack { get; set; }
        /// <summary>
        /// Null where this DotVVM version has no TailwindUI package.
        /// </summary>
        public string TailwindUi { get; set; }
        public bool SupportsHotReload { get; set; }

        // Package ids: the hosting packages and the Bootstrap package are named in the package's own
        // code (NugetService, ProjectService); the others follow the same naming, after the
        // namespaces the templates import.
        public NugetPackage GetDotvvmFrameworkAspNetCorePackage() => Create("DotVVM.AspNetCore", Framework);

        public NugetPackage GetDotvvmFrameworkOwinPackage() => Create("DotVVM.Owin", Framework);

        public NugetPackage GetDotvvmBootstrapPackage() => Create("DotVVM.Controls.Bootstrap", Bootstrap3);

        public NugetPackage GetDotvvmBootstrapFourPackage() => Create("DotVVM.Controls.Bootstrap4", Bootstrap4);

        public NugetPackage GetDotvvmBootstrapFivePackage() => Create("DotVVM.Controls.Bootstrap5", Bootstrap5);

        public NugetPackage GetDotvvmBusinessPackPackage() => Create("DotVVM.BusinessPack", BusinessPack);

        public NugetPackage GetDotvvmTailwindUiPackage() => TailwindUi == null ? null : Create("DotVVM.Controls.Tailwind", TailwindUi);

        public NugetPackage GetDotvvmHotReloadPackage() => Create("DotVVM.HotReload", Framework);

        public NugetPackage GetDotvvmHotReloadAspNetCorePackage() => Create("DotVVM.HotReload.AspNetCore", Framework);

        public NugetPackage GetDotvvmHotReloadOwinPackage() => Create("DotVVM.HotReload.Owin", Framework);

        private static NugetPackage Create(string id, string version) => new NugetPackage { Id = id, Version = version };
    }
}
