/*
 * Install step that unpacks the extension archive into a new random temporary folder and then
 * finds the single .vsix file inside it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install
{
    public class ExtractArchiveStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            // Extraction runs on the thread pool. With ConfigureAwait(false), the code after it
            // may continue off the calling thread.
            await Task.Run(() =>
            {
                // The path is stored before extraction, so the state already points at the folder
                // even if extraction throws.
                State.ExtractedArchivePath = GetTempPath();

                ZipFile.ExtractToDirectory(State.ExtensionArchivePath, State.ExtractedArchivePath);
            }).ConfigureAwait(false);

            // Looks at top-level .vsix files only. Single() throws if there are none or more than
            // one.
            State.VsixPath = Directory.GetFiles(State.ExtractedArchivePath, "*.vsix")
                .Single();

            // Reports 83 percent with the RemovingFreeVs stage.
            State.SetProgress(83, InstallationProgress.RemovingFreeVs);
        }


        private static string GetTempPath()
        {
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DotVVM",
                System.IO.Path.GetRandomFileName());

            // Any folder that already has this random name is deleted, so extraction starts in an
            // empty directory.
            if (Directory.Exists(tempPath))
                Directory.Delete(tempPath, true);

            Directory.CreateDirectory(tempPath);

            return tempPath;
        }
    }
}
