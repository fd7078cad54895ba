/*
 * Decides from the path's ending alone whether it names a DotVVM markup file, and a null path
 * gives false.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Common.Helpers
{
    public static class DotvvmFileHelper
    {
        public static bool IsDotvvmDocument(string itemFullPath)
        {
            if (itemFullPath == null)
            {
                return false;
            }

            // Letter case is ignored, so "Page.DOTHTML" matches, and the file need not exist.
            return itemFullPath.EndsWith(".dothtml", StringComparison.InvariantCultureIgnoreCase)
                || itemFullPath.EndsWith(".dotcontrol", StringComparison.CurrentCultureIgnoreCase)
                || itemFullPath.EndsWith(".dotmaster", StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
