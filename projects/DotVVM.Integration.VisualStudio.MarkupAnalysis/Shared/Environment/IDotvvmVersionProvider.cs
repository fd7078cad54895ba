/*
 * Gives the DotVVM Version asynchronously, either for the current project or as referenced by a
 * given ProjectInfo.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using System;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment
{
    public interface IDotvvmVersionProvider
    {
        Task<Version> GetCurrentProjectDotvvmVersionAsync();
        Task<Version> GetReferencedDotvvmVersionAsync(ProjectInfo project);
    }
}
