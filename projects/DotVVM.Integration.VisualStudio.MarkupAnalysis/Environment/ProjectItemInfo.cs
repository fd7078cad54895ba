/*
 * Immutable description of one project item: its id, name, full path, default namespace and a
 * lazily computed explorer tree path. The constructor does not keep the parent ProjectInfo. It
 * copies only the parent's Id, UniqueName and FullName. IsDotvvmFile is decided once, at
 * construction, from the full path.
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
            ParentProjectFilePath = parentProjectInfo.FullName;

            // A null, empty or whitespace path short-circuits to false before the helper is
            // called.
            IsDotvvmFile = !string.IsNullOrWhiteSpace(fullPath) && DotvvmFileHelper.IsDotvvmDocument(fullPath);
            // Every auto-property must be assigned in the struct constructor, and no value for
            // this one is passed in, so it is set to null.
            RelativePath = null;
        }
        public uint ItemId { get; }
        public string Name { get; }
        public Guid ParentProjectId { get; }
        public string ParentProjectUniqueName { get; }
        public string ParentProjectFilePath { get; }
        public string FullPath { get; }
        public string RelativePath { get; }
        public bool IsDotvvmFile { get; }
        public Lazy<string> ExplorerTreePath { get; }
        public bool IsPhysicalFile { get; }
        public string DefaultNamespace { get; }
    }
}
