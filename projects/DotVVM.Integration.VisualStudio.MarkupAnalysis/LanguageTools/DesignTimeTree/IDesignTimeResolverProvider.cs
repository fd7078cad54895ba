/*
 * For a full file name, gives asynchronous access to a design-time control resolver and a control
 * tree resolver.
 */
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public interface IDesignTimeResolverProvider
    {
        Task<DesignTimeControlResolver> GetControlResolverAsync(string fullFileName);
        Task<DesignTimeControlTreeResolver> GetControlTreeResolverAsync(string fullFileName);
    }
}
