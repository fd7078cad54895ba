/*
 * Decides only from how a path ends whether it names a DotVVM markup file; the file is never
 * opened or checked for existence.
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
            // Case is ignored, so "Views\Site.DotMaster" returns true, while "page.dothtml.bak"
            // returns false because only the final suffix counts.
            return itemFullPath.EndsWith(".dothtml", StringComparison.InvariantCultureIgnoreCase)
                   || itemFullPath.EndsWith(".dotcontrol", StringComparison.CurrentCultureIgnoreCase)
                   || itemFullPath.EndsWith(".dotmaster", StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
