/*
 * Holds two lists of path strings, each starting empty so callers can add to them without a null
 * check.
 */
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class AddFolderResult
    {
        public List<string> ExistingProjectItems { get; set; } = new List<string>();

        public List<string> ExistingFolderOnDisk { get; set; } = new List<string>();
    }
}
