/*
 * Immutable snapshot of a project's identity, paths, target framework and global namespace, set
 * once through the constructor. The output assembly is a Lazy<string>, so whatever produces it
 * runs only when Value is first read. IsDotNetCore is computed from TargetFramework on each read
 * rather than stored.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class ProjectInfo
    {
        public ProjectInfo(bool isVsProject, string fullName, string uniqueName, string fullPath,
            Lazy<string> outputAssembly, string name, string fileName, bool hasProperties,
            string targetFramework, string globalNamespace)
        {
            IsVsProject = isVsProject;
            FullName = fullName;
            UniqueName = uniqueName;
            FullPath = fullPath;
            OutputAssembly = outputAssembly;
            Name = name;
            FileName = fileName;
            HasProperties = hasProperties;
            TargetFramework = targetFramework;
            GlobalNamespace = globalNamespace;
        }

        public bool IsVsProject { get; }
        public Lazy<string> OutputAssembly { get; }
        public string Name { get; }
        public string FullName { get; }
        public string UniqueName { get; }
        public string FullPath { get; }
        public string FileName { get; }
        public bool HasProperties { get; }
        public string TargetFramework { get; }
        public string GlobalNamespace { get; }

        /// <summary>
        /// True only when TargetFramework starts with ".NETCoreApp", ignoring case under the
        /// current culture. A null TargetFramework gives false through the null-conditional and ??,
        /// and ".NETFramework" also gives false.
        /// </summary>
        public bool IsDotNetCore
        {
            get
            {
                return TargetFramework?.StartsWith(".NETCoreApp", StringComparison.CurrentCultureIgnoreCase) ?? false;
            }
        }
    }
}
