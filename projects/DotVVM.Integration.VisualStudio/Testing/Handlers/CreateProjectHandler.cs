/*
 * Recreates a project from scratch for a test. It removes any project of the same name from the
 * open solution, then deletes and recreates that project's folder beside the solution file. Last,
 * it adds a new project from the DotVVM C# web template and returns the project's UniqueName, or
 * null when no project object comes back.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using EnvDTE80;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [Export(typeof(ITestingServerMessageHandler))]
    public class CreateProjectHandler : TestingServerMessageHandler<CreateProjectMessage>
    {
        private readonly IRawDTEProvider dteProvider;

        [ImportingConstructor]
        public CreateProjectHandler(IRawDTEProvider dteProvider)
        {
            this.dteProvider = dteProvider;
        }

        protected override async Task<object?> ProcessMessageCoreAsync(CreateProjectMessage message)
        {
            var rawDte = await dteProvider.DteService.GetValueAsync();
            var dte2 = (Solution2)rawDte.Solution;
            var existingProject = dte2.Projects.OfType<EnvDTE.Project>().FirstOrDefault(p => p.Name == message.Name);
            // Only the first project with a matching name is removed.
            if (existingProject != null)
                dte2.Remove(existingProject);

            var solutionFolder = Path.Combine(Path.GetDirectoryName(rawDte.Solution.FileName), message.Name);
            // The recursive delete clears out files from earlier runs, so the template is unpacked
            // into an empty folder.
            if (Directory.Exists(solutionFolder))
                Directory.Delete(solutionFolder, true);
            Directory.CreateDirectory(solutionFolder);

            var projectTemplate = dte2.GetProjectTemplate("Web\\1033\\DotvvmProject.zip|FrameworkVersion=4.5.1", "CSharp");


            // Passing false for Exclusive adds the project to the current solution instead of
            // closing that solution first.
            var project = rawDte.Solution.AddFromTemplate(projectTemplate, solutionFolder, message.Name, false);

            return project?.UniqueName;
        }
    }
}
