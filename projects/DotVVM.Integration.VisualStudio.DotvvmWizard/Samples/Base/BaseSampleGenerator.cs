/*
 * Generates sample source files by reflection. It finds every BaseTemplate subclass in the common
 * and the platform-specific template namespaces of the wizard assembly. Each one is instantiated,
 * bound to the view model, and its transformed text is written into the project. Subclasses supply
 * only SpecificTemplatesNamespace and GetDependencies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Samples.Base
{
    public abstract class BaseSampleGenerator : ISampleGenerator
    {
        private const string CommonTemplatesNamespace = "DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common";

        protected abstract string SpecificTemplatesNamespace { get; }

        public abstract ProjectDependencies GetDependencies(SampleTemplateViewModel templateViewModel);

        public void GenerateSample(IProject project, SampleTemplateViewModel viewModel)
        {
            var commonTemplateTypes = GetTemplateTypesInNamespace(CommonTemplatesNamespace);
            var specificTemplateTypes = GetTemplateTypesInNamespace(SpecificTemplatesNamespace);

            AddTypesToProject(project, viewModel, commonTemplateTypes);
            AddTypesToProject(project, viewModel, specificTemplateTypes);
        }

        private void AddTypesToProject(IProject project, SampleTemplateViewModel viewModel, IEnumerable<Type> types)
        {
            foreach (var type in types)
            {
                if (type.IsSubclassOf(typeof(BaseTemplate)))
                {
                    // Activator.CreateInstance needs a parameterless constructor on each template
                    // type. ViewModel is assigned before AddToProject and TransformText are read,
                    // so both can use it.
                    var instance = (BaseTemplate)Activator.CreateInstance(type);
                    instance.ViewModel = viewModel;

                    if (instance.AddToProject)
                    {
                        var content = instance.TransformText();
                        // FilePath is taken relative to the folder returned by
                        // IProject.GetProjectPath, unless it is itself rooted, in which case
                        // Path.Combine returns it unchanged.
                        var filePath = Path.Combine(project.GetProjectPath(), instance.FilePath);

                        project.AddFile(filePath, content, instance.Encoding);
                    }
                }
            }
        }

        /// <summary>
        /// StartsWith matches a namespace prefix, so templates in any sub-namespace are picked up
        /// too. The order in which GetTypes returns types is not guaranteed, so neither is the
        /// order files are added.
        /// </summary>
        private IEnumerable<Type> GetTemplateTypesInNamespace(string nameSpace) => typeof(TemplateViewModelsMapper)
            .Assembly
            .GetTypes()
            .Where(t => t.Namespace.StartsWith(nameSpace, StringComparison.Ordinal))
            .Where(t => t.IsSubclassOf(typeof(BaseTemplate)));
    }
}
