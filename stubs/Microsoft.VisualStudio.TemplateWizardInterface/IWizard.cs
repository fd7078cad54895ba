// Stand-in for Microsoft.VisualStudio.TemplateWizard.IWizard (Visual Studio's template wizard interface,
// not served by any registry). Visual Studio calls these members on the wizard named in a .vstemplate
// while it creates a project from that template; here the example host and tests call them.
using System.Collections.Generic;
using EnvDTE;

namespace Microsoft.VisualStudio.TemplateWizard
{
    public interface IWizard
    {
        void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);

        void ProjectFinishedGenerating(Project project);

        void ProjectItemFinishedGenerating(ProjectItem projectItem);

        bool ShouldAddProjectItem(string filePath);

        void BeforeOpeningFile(ProjectItem projectItem);

        void RunFinished();
    }
}
