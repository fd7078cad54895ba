using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Dialogs;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates
{
    /// <summary>
    /// Builds the template view model of a new project from the parameters of the project template.
    /// </summary>
    public static class TemplateViewModelsMapper
    {
        /// <summary>
        /// RootNamespace comes from $safeprojectname$; every other property of the view model can be
        /// given as a template parameter named after it (e.g. $AspNetCore$, $AddCrud$), case
        /// ignored. Without one, the stable DotVVM version and the newest ASP.NET Core version are
        /// taken, and hot reload follows the chosen DotVVM version.
        /// </summary>
        public static SampleTemplateViewModel MapSampleTemplateViewModel(IDictionary<string, string> replacementsDictionary)
        {
            var viewModel = new SampleTemplateViewModel
            {
                RootNamespace = replacementsDictionary["$safeprojectname$"],
                DotvvmPackagesVersion = NugetPackage.StableDotvvmVersion,
                AspNetCoreVersion = Enum.GetNames(typeof(NetCoreVersion)).Last()
            };

            var givenProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in typeof(SampleTemplateViewModel).GetProperties())
            {
                var key = replacementsDictionary.Keys.FirstOrDefault(k => string.Equals(k, "$" + property.Name + "$", StringComparison.OrdinalIgnoreCase));
                if (key != null)
                {
                    var converter = TypeDescriptor.GetConverter(property.PropertyType);
                    property.SetValue(viewModel, converter.ConvertFromInvariantString(replacementsDictionary[key]));
                    givenProperties.Add(property.Name);
                }
            }

            var packageVersions = NugetPackage.DotvvmVersionDictionary[viewModel.DotvvmPackagesVersion];
            if (!givenProperties.Contains(nameof(SampleTemplateViewModel.SupportsHotReload)))
            {
                viewModel.SupportsHotReload = packageVersions.SupportsHotReload;
            }
            if (!givenProperties.Contains(nameof(SampleTemplateViewModel.DotvvmPackagesAssemblyVersion)))
            {
                viewModel.DotvvmPackagesAssemblyVersion = packageVersions.Framework + ".0";
            }

            return viewModel;
        }
    }
}
