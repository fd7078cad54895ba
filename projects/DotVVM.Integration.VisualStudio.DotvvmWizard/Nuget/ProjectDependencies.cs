using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Libman;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget
{
    /// <summary>
    /// What a generated sample needs besides its files: NuGet packages, framework assembly
    /// references and client-side LibMan libraries.
    /// </summary>
    public class ProjectDependencies
    {
        public List<NugetPackage> NugetPackages { get; set; } = new List<NugetPackage>();

        public List<string> ReferencedAssemblies { get; set; } = new List<string>();

        public List<LibmanPackage> LibmanPackages { get; set; } = new List<LibmanPackage>();
    }
}
