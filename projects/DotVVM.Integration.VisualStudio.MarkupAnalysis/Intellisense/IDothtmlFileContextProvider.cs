/*
 * Returns a DothtmlFileContext for the given file name asynchronously.
 */
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense
{
    public interface IDothtmlFileContextProvider
    {
        Task<DothtmlFileContext> GetContextUncachedAsync(string fileName);
    }
}
