/*
 * An immutable snapshot of a project's identity, paths, target framework string and global
 * namespace, filled entirely through the constructor. The output assembly path is held as a Lazy,
 * so it is computed only when its Value is first read. The framework string is stored raw, and two
 * properties derive from it.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Versioning;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class ProjectInfo
    {
        public ProjectInfo(bool isVsProject, string fullName, string uniqueName, string fullPath, Lazy<string> outputAssembly, string name, string fileName, bool hasProperties, string targetFramework, string globalNamespace)
        {
            IsVsProject = isVsProject;
            FullName = fullName;
            UniqueName = uniqueName;
            FullPath = fullPath;
            OutputAssembly = outputAssembly;
            Name = name;
            FileName = fileName;
            HasProperties = hasProperties;
            TargetFrameworkName = targetFramework;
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

        public string TargetFrameworkName { get; }

        /// <summary>
        /// This is a case-insensitive prefix test on the framework string, and a null
        /// TargetFrameworkName gives false; for example ".NETCoreApp,Version=v3.1" gives true.
        /// </summary>
        public bool IsDotNetCore => TargetFrameworkName?.StartsWith(".NETCoreApp", StringComparison.CurrentCultureIgnoreCase) ?? false;

        public string GlobalNamespace { get; }

        /// <summary>
        /// JSON serialization skips this property, and each read builds a new FrameworkName; that
        /// constructor throws if TargetFrameworkName is null or not in the "Identifier,Version=vX"
        /// form.
        /// </summary>
        [JsonIgnore]
        public FrameworkName TargetFramework => new FrameworkName(TargetFrameworkName);
    }
}
