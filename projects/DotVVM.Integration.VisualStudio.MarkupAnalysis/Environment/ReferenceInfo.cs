/*
 * Immutable description of one reference: name, path, version and, for a project reference, the
 * referenced project's unique name.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public struct ReferenceInfo
    {
        public ReferenceInfo(string name, string path, string version, string referencedProjectUniqueName)
        {
            Name = name;
            Path = path;
            Version = version;
            ProjectUniqueName = referencedProjectUniqueName;
        }
        public string Name { get; }
        public string Path { get; }
        public string Version { get; }
        public string ProjectUniqueName { get; }
        /// <summary>
        /// A project reference is any reference whose unique name is not null; an empty string
        /// still counts as a project.
        /// </summary>
        public bool IsProject { get { return ProjectUniqueName != null; } }
    }
}
