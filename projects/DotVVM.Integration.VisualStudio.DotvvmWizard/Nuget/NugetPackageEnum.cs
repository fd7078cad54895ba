namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget
{
    /// <summary>
    /// The ASP.NET Core packages whose version follows the chosen NetCoreVersion; keys of
    /// NugetPackage.PackageVersionDictionary.
    /// </summary>
    public enum NugetPackageEnum
    {
        AspNetCoreAuthenticationOpenIdConnect,
        AspNetCoreEntityFrameworkCore,
        AspNetCoreEntityFrameworkCoreIdentity,
        AspNetCoreEntityFrameworkCoreIdentitySqlServer
    }
}
