/*
 * Unzips the archive on a thread-pool thread into a new random folder under the temp directory's
 * DotVVM folder. It then records the .vsix file at that folder's top level for VsixInstallerStep
 * and reports 83 percent.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2017.Install
{
    public class ExtractArchiveStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            await Task.Run(() =>
            {
                State.ExtractedArchivePath = GetTempPath();
                System.IO.Compression.ZipFile.ExtractToDirectory(State.ExtensionArchivePath, State.ExtractedArchivePath);
            }).ConfigureAwait(false);
            // Single throws when the top level holds no .vsix file or more than one.
            State.VsixPath = Directory.GetFiles(State.ExtractedArchivePath, "*.vsix").Single();
            State.SetProgress.Invoke(83, InstallationProgress.RemovingFreeVs);
        }

        private static string GetTempPath()
        {
            string appTemp = Path.Combine(Path.GetTempPath(), "DotVVM", Path.GetRandomFileName());
            if (Directory.Exists(appTemp))
            {
                Directory.Delete(appTemp, true);
            }

            Directory.CreateDirectory(appTemp);
            return appTemp;
        }
    }
}
