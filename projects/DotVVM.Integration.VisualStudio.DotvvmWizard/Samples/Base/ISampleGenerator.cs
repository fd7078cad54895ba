/*
 * Contract for sample generators: one method writes a sample into a project based on a sample
 * template view model, and the other derives that sample's project dependencies from such a view
 * model.
 */
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Samples.Base
{
    public interface ISampleGenerator
    {
        void GenerateSample(IProject project, SampleTemplateViewModel viewModel);

        ProjectDependencies GetDependencies(SampleTemplateViewModel templateViewModel);
    }
}
