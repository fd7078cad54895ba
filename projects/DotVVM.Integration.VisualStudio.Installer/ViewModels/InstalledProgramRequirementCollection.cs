/*
 * Groups the requirements for one Visual Studio version. UnmetRequirements filters out the
 * installed entries again each time it is enumerated.
 */
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    public class InstalledProgramRequirementCollection
    {
        public string VersionName { get; set; }
        public List<InstalledProgramRequirement> Requirements { get; set; }
        public IEnumerable<InstalledProgramRequirement> UnmetRequirements => Requirements.Where(r => !r.IsInstalled);
    }
}
