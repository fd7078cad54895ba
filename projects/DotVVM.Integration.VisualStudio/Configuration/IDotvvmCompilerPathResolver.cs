/*
 * Declares an asynchronous per-project lookup whose result is a CompilerStartInfo value.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    public interface IDotvvmCompilerPathResolver
    {
        Task<CompilerStartInfo> GetCompilerPathAsync(ProjectInfo project);
    }
}
