/*
 * Holds two path lists from an add-folder operation, items already in the project and folders
 * already on disk; both start empty.
 */
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class AddFolderResult
    {
        public List<string> ExistingProjectItems { get; set; } = new List<string>();
        public List<string> ExistingFolderOnDisk { get; set; } = new List<string>();
    }
}
