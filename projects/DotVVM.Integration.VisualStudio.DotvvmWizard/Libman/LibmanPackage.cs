namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Libman
{
    /// <summary>
    /// A client-side library that an ASP.NET Core project gets through LibMan (the successor of
    /// BowerPackage; the versions follow the NuGet packages of the same libraries).
    /// </summary>
    public class LibmanPackage
    {
        public string PackageName { get; set; }
        public string PackageVersion { get; set; }

        public static LibmanPackage jQuery = new LibmanPackage { PackageName = "jquery", PackageVersion = "3.4.1" };
        public static LibmanPackage Bootstrap = new LibmanPackage { PackageName = "bootstrap", PackageVersion = "3.4.1" };
        public static LibmanPackage BootstrapFour = new LibmanPackage { PackageName = "bootstrap", PackageVersion = "4.6.0" };
        public static LibmanPackage BootstrapFive = new LibmanPackage { PackageName = "bootstrap", PackageVersion = "5.2.3" };
    }
}
