// Stand-in for Microsoft.VisualStudio.TemplateWizard.WizardRunKind (Visual Studio's template wizard
// interface, not served by any registry): what kind of template the wizard runs for.
namespace Microsoft.VisualStudio.TemplateWizard
{
    public enum WizardRunKind
    {
        AsNewItem,
        AsNewProject,
        AsMultiProject
    }
}
