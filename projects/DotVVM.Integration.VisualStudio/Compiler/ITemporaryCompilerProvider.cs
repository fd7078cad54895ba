/*
 * Declares two per-project factories: one asynchronously creates a TemporaryCompiler, and the
 * other synchronously creates a compilation runner.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.Compiler
{
    public interface ITemporaryCompilerProvider
    {
        Task<TemporaryCompiler> CreateTemporaryCompilerAsync(ProjectInfo project);
    }
    public interface ICompilationRunnerProvider
    {
        ICompilationRunner CreateCompilationRunner(ProjectInfo project);
    }
}
