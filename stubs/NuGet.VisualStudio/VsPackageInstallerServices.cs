// Stand-in for NuGet.VisualStudio's installer services that NuGet exports into Visual Studio's MEF catalog
// (IVsPackageInstaller2, IVsPackageInstallerServices, IVsPackageInstallerEvents). Only the members the package calls.
using EnvDTE;

namespace NuGet.VisualStudio
{
    public interface IVsPackageInstaller2 : IVsPackageInstaller
    {
        /// <summary>
        /// Installs the latest version of <paramref name="packageId"/> from <paramref name="source"/> into
        /// <paramref name="project"/>.
        /// </summary>
        void InstallLatestPackage(string source, Project project, string packageId, bool includePrerelease, bool ignoreDependencies);
    }

    public interface IVsPackageInstallerServices
    {
        bool IsPackageInstalled(Project project, string id);
    }

    public interface IVsPackageMetadata
    {
        string Id { get; }

        string VersionString { get; }
    }

    public delegate void VsPackageEventHandler(IVsPackageMetadata metadata);

    public interface IVsPackageInstallerEvents
    {
        /// <summary>
        /// Raised before each package (dependencies included) is installed.
        /// </summary>
        event VsPackageEventHandler PackageInstalling;

        event VsPackageEventHandler PackageInstalled;
    }
}
