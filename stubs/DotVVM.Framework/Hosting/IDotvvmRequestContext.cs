// Stand-in for DotVVM.Framework, written from this project's calls only.

namespace DotVVM.Framework.Hosting
{
    /// <summary>The current HTTP request (only passed through by this project).</summary>
    public interface IDotvvmRequestContext
    {
    }
}
