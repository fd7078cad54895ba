/*
 * Recreates a DotVVM test project from scratch. Any project with the requested name is removed
 * from the solution, and its folder next to the solution file is deleted and recreated empty. A
 * new C# project is then added from the DotVVM web template. The reply is the new project's
 * UniqueName, or null.
 */
using System.Linq;
using System.IO;
using System.ComponentModel.Composition;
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



        protected override object ProcessMessageCore(CreateProjectMessage message)
        {
            var solution = (Solution2)dteProvider.RawDTE.Solution;

            // remove project if it exists
            var project = solution.Projects.OfType<EnvDTE.Project>().FirstOrDefault(p => p.Name == message.Name);
            if (project != null)
            {
                // Only the first project with that name is removed, and only from the solution;
                // its files are dealt with by the folder step below.
                solution.Remove(project);
            }

            // remove the folder
            var folderPath = Path.Combine(Path.GetDirectoryName(dteProvider.RawDTE.Solution.FileName), message.Name);
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, true);
            }
            Directory.CreateDirectory(folderPath);

            string templatePath = solution.GetProjectTemplate("Web\\1033\\DotvvmProject.zip|FrameworkVersion=4.5.1", "CSharp");

            // false adds the project to the open solution instead of closing it and creating a new
            // one.
            var project2 = ((EnvDTE.Solution)dteProvider.RawDTE.Solution).AddFromTemplate(templatePath, folderPath, message.Name, false);
            return project2?.UniqueName;
        }
    }
}
