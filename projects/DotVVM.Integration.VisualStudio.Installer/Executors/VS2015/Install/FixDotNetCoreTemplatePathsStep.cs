/*
 * Install step that renames a project template folder extracted with a percent-encoded space,
 * ".NET%20Core", to the same name with a real space.
 */
using System.IO;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install
{
    public class FixDotNetCoreTemplatePathsStep : ExecutorStepBase<InstallState>
    {
        protected override Task ExecuteCore()
        {
            // ReSharper disable once StringLiteralTypo
            var actualFolder = System.IO.Path.Combine(State.ExtensionInstallDirectory,
                @"ProjectTemplates\CSharp\.NET%20Core");
            var shouldBeFolder = System.IO.Path.Combine(State.ExtensionInstallDirectory,
                @"ProjectTemplates\CSharp\.NET Core");

            // Does nothing when the encoded folder is absent. Directory.Move throws if the target
            // folder already exists.
            if (Directory.Exists(actualFolder))
            {
                Directory.Move(actualFolder, shouldBeFolder);
            }

            return Task.CompletedTask;
        }
    }
}
