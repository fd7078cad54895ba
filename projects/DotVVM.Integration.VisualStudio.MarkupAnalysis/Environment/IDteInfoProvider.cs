/*
 * Supplies DteInfo asynchronously through one task-returning method.
 */
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public interface IDteInfoProvider
    {
        Task<DteInfo> GetDteInfoAsync();
    }
}
