// Stand-in for NuGet.VisualStudio.IVsPackageInstaller, the package installer service that NuGet exports
// into Visual Studio's MEF catalog. Only the member the wizard calls.
using EnvDTE;

namespace NuGet.VisualStudio
{
    public interface IVsPackageInstaller
    {
        /// <summary>
        /// Installs version <paramref name="version"/> of package <paramref name="packageId"/> from the feed
        /// <paramref name="source"/> into <paramref name="project"/>.
        /// </summary>
        void InstallPackage(string source, Project project, string packageId, string version, bool ignoreDependencies);
    }
}
