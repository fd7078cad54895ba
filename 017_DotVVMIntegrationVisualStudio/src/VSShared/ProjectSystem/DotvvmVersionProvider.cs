/*
 * Reports DotVVM framework versions to MEF consumers. One method returns a fixed version for the
 * current project. The other looks up a project's references through the injected project system
 * service and parses the version of the reference named DotVVM.Framework, returning null when no
 * such reference exists.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using System.Threading.Tasks;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.VSShared.ProjectSystem
{
    [Export]
    [Export(typeof(IDotvvmVersionProvider))]
    public class DotvvmVersionProvider : IDotvvmVersionProvider
    {
        private const string DotvvmAssemblyName = "DotVVM.Framework";
        private readonly IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public DotvvmVersionProvider(IProjectSystemService projectSystemService)
        {
            this.projectSystemService = projectSystemService;
        }

        public async Task<Version> GetCurrentProjectDotvvmVersionAsync()
        {
            // Returns 2.0.0 for any project, without consulting projectSystemService.
            return new Version(2, 0, 0);
        }

        public async Task<Version> GetReferencedDotvvmVersionAsync(ProjectInfo project)
        {
            // Profiler.Track opens a disposable scope that the using block ends on every return
            // path, including the null one.
            using (Profiler.Track())
            {
                // find appropriate item
                var references = await projectSystemService.GetAllProjectReferencesAsync(project);
                // The name must match exactly, case-sensitively, and the first match wins if
                // several references share it.
                var dotvvmReference = references
                    .FirstOrDefault(r => r.Name == DotvvmAssemblyName);
                if (dotvvmReference != null)
                {
                    return new Version(dotvvmReference.Version);
                }
                
                // could not determine current Dotvvm version
                return null;
            }
        }
    }
}
