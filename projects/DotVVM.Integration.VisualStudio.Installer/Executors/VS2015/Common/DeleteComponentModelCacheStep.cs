using System;
using System.IO;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Common
{
    /// <summary>
    /// Removes the ComponentModelCache folder, so Visual Studio will be forced to update the config files
    /// </summary>
    public class DeleteComponentModelCacheStep : ExecutorStepBase<CommonState>
    {
        /// <summary>
        /// The cache folder lives under the profile folder for State.VisualStudioVersion. The
        /// VS2015 installer runs this step both before and after devenv /setup.
        /// </summary>
        protected override async Task ExecuteCore()
        {
            var profileFolder = PathsHelper.GetVsProfileFolder(State.VisualStudioVersion);
            var componentModelFolder = Path.Combine(profileFolder, "ComponentModelCache");
            await FileSystemHelper.SafeDeleteDirectory(componentModelFolder);
        }
    }
}
