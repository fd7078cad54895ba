/*
 * Immutable value that pairs a document's path and full name with the project item it belongs to;
 * all three are set only by the constructor.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public struct DocumentInfo
    {
        public DocumentInfo(string path, string fullName, ProjectItemInfo projectItem)
        {
            Path = path;
            FullName = fullName;
            ProjectItem = projectItem;
        }
        public string Path { get; }
        public string FullName { get; }
        public ProjectItemInfo ProjectItem { get; }
    }
}
