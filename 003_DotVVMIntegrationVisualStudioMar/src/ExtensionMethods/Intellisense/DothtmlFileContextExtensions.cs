/*
 * Reports whether the design-time syntax tree of a dothtml file context can be built. It awaits
 * the tree's root and turns any exception into false instead of letting it propagate to the
 * caller.
 */
using System;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense
{
    public static class DothtmlFileContextExtensions
    {
        #region ----------------- public -----------------
        public static async Task<bool> TryGetTreeAsync(this DothtmlFileContext context)
        {
            try
            {
                // The returned root is discarded; all that matters is whether awaiting it finishes
                // without throwing.
                await context.DesignTimeTree.GetRootAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion ----------------- public -----------------
    }
}
