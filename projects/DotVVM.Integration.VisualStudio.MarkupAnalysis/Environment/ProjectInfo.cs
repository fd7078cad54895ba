/*
 * Immutable snapshot of a project: identity, paths, output assembly, target framework name, root
 * namespace and lazily loaded references. The two constructors differ only in References. The one
 * marked for JSON deserialization installs a lazy empty array, since References is excluded from
 * JSON; the other keeps the caller's Lazy. Both derive IsDotNetCore from the target framework
 * name. Empty uses Guid.Empty as its Id, which is the only thing IsEmpty tests.
 */
using System;
using System.Runtime.Versioning;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public struct ProjectInfo
    {
        [JsonConstructor]
        public ProjectInfo(Guid id, bool isVsProject, string fullName, string uniqueName, string projectDirectory, string outputAssembly, string name, string fileName, bool hasProperties, string targetFramework, string globalNamespace)
        {
            this.Id = id;
            this.IsVsProject = isVsProject;
            this.FullName = fullName;
            this.UniqueName = uniqueName;
            this.ProjectDirectory = projectDirectory;
            this.OutputAssembly = outputAssembly;
            this.Name = name;
            this.FileName = fileName;
            this.HasProperties = hasProperties;
            this.TargetFrameworkName = targetFramework;
            this.GlobalNamespace = globalNamespace;
            // This Lazy only creates an empty array instance, not the real
            // references.
            this.References = new Lazy<ReferenceInfo[]>(() => new ReferenceInfo[0]);
            // Case-insensitive prefix test: a name beginning ".NETCoreApp" gives true, one
            // beginning ".NETFramework" gives false, and a null name falls through the ?? to
            // false.
            this.IsDotNetCore = TargetFrameworkName?.StartsWith(".NETCoreApp", StringComparison.CurrentCultureIgnoreCase) ?? false;
        }
        public ProjectInfo(Guid id, bool isVsProject, string fullName, string uniqueName, string projectDirectory, string outputAssembly, string name, string fileName, bool hasProperties, string targetFramework, string globalNamespace, Lazy<ReferenceInfo[]> references)
        {
            this.Id = id;
            this.IsVsProject = isVsProject;
            this.FullName = fullName;
            this.UniqueName = uniqueName;
            this.ProjectDirectory = projectDirectory;
            this.OutputAssembly = outputAssembly;
            this.Name = name;
            this.FileName = fileName;
            this.HasProperties = hasProperties;
            this.TargetFrameworkName = targetFramework;
            this.GlobalNamespace = globalNamespace;
            this.References = references;
            this.IsDotNetCore = TargetFrameworkName?.StartsWith(".NETCoreApp", StringComparison.CurrentCultureIgnoreCase) ?? false;
        }
        /// <summary>
        /// Only the Id is compared, so any instance whose Id is Guid.Empty counts as empty,
        /// including Empty and default(ProjectInfo).
        /// </summary>
        public bool IsEmpty()
        {
            return Guid.Empty == Id;
        }

        public bool IsVsProject { get; }
        public string OutputAssembly { get; }
        public string Name { get; }
        public string FullName { get; }
        public string UniqueName { get; }
        public Guid Id { get; }
        public string ProjectDirectory { get; }
        public string FileName { get; }
        public bool HasProperties { get; }
        public string TargetFrameworkName { get; }
        public string GlobalNamespace { get; }

        [JsonIgnore]
        public Lazy<ReferenceInfo[]> References { get; }
        public bool IsDotNetCore { get; }

        /// <summary>
        /// Not serialized; it is rebuilt from TargetFrameworkName on every access.
        /// </summary>
        [JsonIgnore]
        public FrameworkName TargetFramework
        {
            get
            {
                // The FrameworkName constructor throws for a null, empty or malformed name, so
                // reading this on Empty, whose name is "", throws.
                return new FrameworkName(TargetFrameworkName);
            }
        }

        /// <summary>
        /// All strings are empty rather than null, and References yields an empty array, so callers
        /// can read them without null checks.
        /// </summary>
        public static ProjectInfo Empty { get; } = new ProjectInfo(Guid.Empty, false, "", "", "", "", "", "", false, "", "", new Lazy<ReferenceInfo[]>(() => new ReferenceInfo[0]));
    }
}
