using System;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense
{
    /// <summary>
    /// Contains extension methods for the `DothtmlFileContext` cass.
    /// </summary>
    public static class DothtmlFileContextExtensions
    {
        /// <summary>
        /// Tries to obtain the Dothtml tree for the file which raised an intellisense event.
        /// </summary>
        public static async Task<bool> TryGetTreeAsync(this DothtmlFileContext context)
        {
            // Any exception while building the tree, including parse errors, counts as failure;
            // the tree itself is not returned.
            try
            {
                await context.DesignTimeTree.GetRootAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
