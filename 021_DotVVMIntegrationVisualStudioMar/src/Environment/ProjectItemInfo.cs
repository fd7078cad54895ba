/*
 * Immutable description of one project item: its name, open state, full path, whether it is a
 * physical file, and its parent ProjectInfo. The explorer tree path and default namespace are
 * Lazy<string>, so their values are computed only when first read.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class ProjectItemInfo
    {
        public ProjectItemInfo(string name, bool isOpen, ProjectInfo parentProject, string fullPath,
            Lazy<string> explorerTreePath, bool isPhysicalFile, Lazy<string> defaultNamespace)
        {
            Name = name;
            IsOpen = isOpen;
            ParentProject = parentProject;
            FullPath = fullPath;
            ExplorerTreePath = explorerTreePath;
            IsPhysicalFile = isPhysicalFile;
            DefaultNamespace = defaultNamespace;
        }

        public string Name { get; }
        public bool IsOpen { get; }
        public ProjectInfo ParentProject { get; }
        public string FullPath { get; }
        public Lazy<string> ExplorerTreePath { get; }
        public bool IsPhysicalFile { get; }
        public Lazy<string> DefaultNamespace { get; }
    }
}
