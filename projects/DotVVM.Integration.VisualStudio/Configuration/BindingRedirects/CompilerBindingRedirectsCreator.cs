/*
 * Supplies the dependent-assembly binding redirects for a project. It prefers the redirects
 * already in the project's loaded app configuration. If loading or navigating that configuration
 * throws, it falls back to building one redirect from the project's Newtonsoft.Json reference.
 * GetOrCreateDependentAssembliesAsync chooses the path, CreateBindingRedirectsFromReferencesAsync
 * finds the reference, and CreateDependentAssembly builds the entry.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.VSShared.Configuration.BindingRedirects;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;


namespace DotVVM.Integration.VisualStudio.Configuration.BindingRedirects
{
    [Export(typeof(ICompilerBindingRedirectsCreator))]
    internal class CompilerBindingRedirectsCreator : ICompilerBindingRedirectsCreator
    {
        private readonly IAppConfigLoader loader;
        private readonly IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public CompilerBindingRedirectsCreator(IAppConfigLoader loader, IProjectSystemService projectSystemService)
        {
            this.loader = loader;
            this.projectSystemService = projectSystemService;
        }

        public async Task<IEnumerable<DependentAssembly>> GetOrCreateDependentAssembliesAsync(ProjectInfo project)
        {
            try
            {
                // The whole chain from Runtime to DependentAssemblies sits inside the try, so a
                // load failure and a missing section both end in the catch.
                return loader.LoadConfiguration(project).Runtime.AssemblyBinding.DependentAssemblies;
            }
            catch
            {
                // The bare catch takes every exception type, so any failure in the loader leads
                // here.
                return await CreateBindingRedirectsFromReferencesAsync(project);
            }
        }

        private async Task<IEnumerable<DependentAssembly>> CreateBindingRedirectsFromReferencesAsync(ProjectInfo project)
        {
            var references = await projectSystemService.GetAllProjectReferences(project);

            var newtonsoftRef = references.FirstOrDefault(r => r.Name == "Newtonsoft.Json");

            // When the found reference has no Path, an empty array is returned and no redirect is
            // produced.
            if (newtonsoftRef.Path == null)
            {
                return new DependentAssembly[0];
            }
            return new[]{CreateDependentAssembly(newtonsoftRef)};
        }

        private DependentAssembly CreateDependentAssembly(ReferenceInfo itemReference)
        {
            var dependentAssembly = new DependentAssembly();
            var assemblyIdentity = new AssemblyIdentity
            {
                Name = itemReference.Name,
                Culture = "neutral"
            };
            var bindingRedirect = new BindingRedirect
            {
                NewVersion = itemReference.Version,
                OldVersion = "0.0.0-" + itemReference.Version
            };
            dependentAssembly.AssemblyIdentity = assemblyIdentity;
            dependentAssembly.BindingRedirect = bindingRedirect;
            return dependentAssembly;
        }
    }
}
