/*
 * Declares one asynchronous operation that, given project information, yields a sequence of
 * DependentAssembly entries for compiler binding redirects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Caching;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.ComponentModelHost;

namespace DotVVM.Integration.VisualStudio.Configuration.BindingRedirects
{
    public interface ICompilerBindingRedirectsCreator
    {
        Task<IEnumerable<DependentAssembly>> GetOrCreateDependentAssembliesAsync(ProjectInfo project);
    }
}
