/*
 * Adapts an EnvDTE Project to the IProject interface used by the sample generators, forwarding
 * file creation and path lookup to DTEHelper.
 */
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using EnvDTE;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Samples.Base
{
    public class ProjectWrapper : IProject
    {
        private readonly Project project;

        public ProjectWrapper(Project project)
        {
            this.project = project;
        }

        public void AddFile(string filePath, string fileContent, System.Text.Encoding encoding)
        {
            DTEHelper.AddFileToProject(project, filePath, fileContent, encoding);
        }

        public string GetProjectPath()
        {
            return DTEHelper.GetProjectPath(project);
        }
    }
}
