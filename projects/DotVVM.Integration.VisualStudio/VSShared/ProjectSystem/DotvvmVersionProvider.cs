/*
 * Reports DotVVM framework versions for projects and is exported through MEF both as its own type
 * and as IDotvvmVersionProvider. The referenced version comes from a project's reference list,
 * matched by assembly name.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.VSShared.ProjectSystem
{
    [Export]
    [Export(typeof(IDotvvmVersionProvider))]
    public class DotvvmVersionProvider : IDotvvmVersionProvider
    {
        private readonly IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public DotvvmVersionProvider(IProjectSystemService projectSystemService)
        {
            this.projectSystemService = projectSystemService;
        }

        /// <summary>
        /// The name is compared exactly and case-sensitively with each reference's Name.
        /// </summary>
        private const string DotvvmAssemblyName = "DotVVM.Framework";

        public async Task<Version> GetCurrentProjectDotvvmVersionAsync()
        {
            // get project
            var currentProject = await projectSystemService.GetCurrentProject();
            return await Task.FromResult(new Version(4, 1, 0));
        }

        public Task<Version> GetReferencedDotvvmVersionAsync(ProjectInfo project)
        {
            // A null reference list counts as empty, and if several references match, the first
            // one wins.
            var reference = (project.References.Value ?? Array.Empty<ReferenceInfo>()).FirstOrDefault(r => r.Name == DotvvmAssemblyName);
            // With no version string the result is an empty Version (0.0); otherwise the string is
            // parsed.
            if (reference.Version == null)
                return Task.FromResult(new Version());
            else
                return Task.FromResult(new Version(reference.Version));
        }
    }
}
