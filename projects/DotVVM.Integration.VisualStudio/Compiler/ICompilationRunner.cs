/*
 * Declares an asynchronous run operation whose awaited result is a string.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.Compiler
{
    public interface ICompilationRunner
    {
        Task<string> RunAsync();
    }
}
