/*
 * Describes a project as an immutable struct that Json.NET can round-trip: the JSON constructor
 * takes every serialized property, while References and TargetFramework are excluded by
 * JsonIgnore. IsDotNetCore is worked out once in the constructor from the target framework string
 * rather than on each read. Empty, whose Id is Guid.Empty, stands for "no project", and IsEmpty
 * compares nothing but the Id.
 */
using System;
using System.Runtime.Versioning;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public struct ProjectInfo
    {
        /// <summary>
        /// References is not serialized, so a deserialized project gets a new Lazy of an empty array in its
        /// place.
        /// </summary>
        [JsonConstructor]
        public ProjectInfo(Guid id, bool isVsProject, string fullName, string uniqueName, string projectDirectory, string outputAssembly, string name, string fileName, bool hasProperties, string targetFramework, string globalNamespace) : this(id, isVsProject, fullName, uniqueName, projectDirectory, outputAssembly, name, fileName, hasProperties, targetFramework, globalNamespace, new Lazy<ReferenceInfo[]>(() => new ReferenceInfo[0]))
        {
        }

        public ProjectInfo(Guid id, bool isVsProject, string fullName, string uniqueName, string projectDirectory, string outputAssembly, string name, string fileName, bool hasProperties, string targetFramework, string globalNamespace, Lazy<ReferenceInfo[]> references)
        {
            Id = id;
            IsVsProject = isVsProject;
            FullName = fullName;
            UniqueName = uniqueName;
            ProjectDirectory = projectDirectory;
            OutputAssembly = outputAssembly;
            Name = name;
            FileName = fileName;
            HasProperties = hasProperties;
            TargetFrameworkName = targetFramework;
            GlobalNamespace = globalNamespace;
            References = references;
            // A case-insensitive prefix test under the current culture, so a framework name
            // starting ".netcoreapp" in any casing gives true, any other prefix gives false, and a
            // null name falls through ?. to the ?? false.
            IsDotNetCore = TargetFrameworkName?.StartsWith(".NETCoreApp", StringComparison.CurrentCultureIgnoreCase) ?? false;
        }

        public static ProjectInfo Empty { get; } = new ProjectInfo(Guid.Empty, false, "", "", "", "", "", "", false, "", "", new Lazy<ReferenceInfo[]>(() => new ReferenceInfo[0]));

        /// <summary>
        /// Only the Id is compared, so default(ProjectInfo) and any instance built with Guid.Empty
        /// count as empty whatever their other fields hold.
        /// </summary>
        public bool IsEmpty() => Guid.Empty == Id;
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
        [JsonIgnore]
        public FrameworkName TargetFramework => new FrameworkName(TargetFrameworkName);
        public string GlobalNamespace { get; }
        [JsonIgnore]
        public Lazy<ReferenceInfo[]> References { get; }
        public bool IsDotNetCore { get; }

    }
}
