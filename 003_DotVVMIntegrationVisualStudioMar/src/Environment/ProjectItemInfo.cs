/*
 * Snapshot of one project item as an immutable struct. It copies only the parent project's Id and
 * UniqueName instead of holding the whole ProjectInfo. It decides once, in the constructor,
 * whether the path names a DotVVM document. ExplorerTreePath stays lazy, so its value is computed
 * only when first read.
 */
using System;
using System.Diagnostics;
using DotVVM.Integration.VisualStudio.Common.Helpers;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    [DebuggerDisplay("{Name, nq} | {FullPath, nq}")]
    public struct ProjectItemInfo
    {
        public ProjectItemInfo(uint itemId, string name, string fullPath, Lazy<string> explorerTreePath, bool isPhysicalFile, string defaultNamespace, ProjectInfo parentProjectInfo)
        {
            ItemId = itemId;
            Name = name;
            FullPath = fullPath;
            ExplorerTreePath = explorerTreePath;
            IsPhysicalFile = isPhysicalFile;
            DefaultNamespace = defaultNamespace;
            ParentProjectId = parentProjectInfo.Id;
            ParentProjectUniqueName = parentProjectInfo.UniqueName;
            // A null or whitespace path short-circuits before the helper is called and gives
            // false.
            IsDotvvmFile = !string.IsNullOrWhiteSpace(fullPath) &&
                           DotvvmFileHelper.IsDotvvmDocument(fullPath);
            // A struct constructor must assign every auto-property, and this one gives
            // RelativePath no value other than null.
            RelativePath = null;
        }

        public uint ItemId { get; }
        public string Name { get; }
        public Guid ParentProjectId { get; }
        public string ParentProjectUniqueName { get; }
        public string FullPath { get; }
        public string RelativePath { get; }
        public bool IsDotvvmFile { get; }
        public Lazy<string> ExplorerTreePath { get; }
        public bool IsPhysicalFile { get; }
        public string DefaultNamespace { get; }
    }
}
