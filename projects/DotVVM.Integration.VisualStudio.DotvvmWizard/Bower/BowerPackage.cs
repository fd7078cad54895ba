/*
 * Pairs a Bower package name with a version string, with preset instances for jQuery and
 * Bootstrap.
 */
namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Bower
{
    /// <summary>
    /// As a struct, assigning an instance copies it, so editing a copy leaves the presets
    /// unchanged.
    /// </summary>
    public struct BowerPackage
    {
        public string PackageName { get; set; }
        public string PackageVersion { get; set; }

        public static BowerPackage jQuery = new BowerPackage { PackageName = "jquery", PackageVersion = "3.4.1" };
        public static BowerPackage Bootstrap = new BowerPackage { PackageName = "bootstrap", PackageVersion = "3.3.7" };
        /// <summary>
        /// Shares the package name "bootstrap" with Bootstrap and differs only in version.
        /// </summary>
        public static BowerPackage BootstrapFour = new BowerPackage { PackageName = "bootstrap", PackageVersion = "4.3.1" };
    }
}
