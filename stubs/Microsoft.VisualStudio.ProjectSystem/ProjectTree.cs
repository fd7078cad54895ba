// Stand-in for Visual Studio's project system (Microsoft.VisualStudio.ProjectSystem): the project-tree property contract
// through which a provider sets the icon of a project item.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Microsoft.VisualStudio.ProjectSystem
{
    /// <summary>Limits an export to projects with these capabilities.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class AppliesToAttribute : Attribute
    {
        public AppliesToAttribute(string appliesTo) { AppliesTo = appliesTo; }
        public string AppliesTo { get; }
    }

    /// <summary>Orders exports of one contract (higher first).</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class OrderAttribute : Attribute
    {
        public OrderAttribute(int orderPrecedence) { OrderPrecedence = orderPrecedence; }
        public int OrderPrecedence { get; }
    }

    /// <summary>A set of flags of a tree node.</summary>
    public sealed class ProjectTreeFlags
    {
        private readonly HashSet<string> flags;
        private ProjectTreeFlags(IEnumerable<string> flags) { this.flags = new HashSet<string>(flags, StringComparer.OrdinalIgnoreCase); }

        public static readonly ProjectTreeFlags Empty = new ProjectTreeFlags(new string[0]);
        public static ProjectTreeFlags Create(string flag) => new ProjectTreeFlags(new[] { flag });
        public ProjectTreeFlags Union(ProjectTreeFlags other) => new ProjectTreeFlags(flags.Concat(other.flags));
        /// <summary>True when every flag of <paramref name="other"/> is set here.</summary>
        public bool Contains(ProjectTreeFlags other) => other.flags.All(flags.Contains);
        public override string ToString() => string.Join(" ", flags);

        public static class Common
        {
            public static readonly ProjectTreeFlags ProjectRoot = Create("ProjectRoot");
            public static readonly ProjectTreeFlags Folder = Create("Folder");
            public static readonly ProjectTreeFlags ProjectItem = Create("ProjectItem");
        }
    }

    /// <summary>An image from an image manifest.</summary>
    public sealed class ProjectImageMoniker
    {
        public ProjectImageMoniker(Guid guid, int id) { Guid = guid; Id = id; }
        public Guid Guid { get; }
        public int Id { get; }
        public override string ToString() => $"{Guid}:{Id}";
    }

    public interface IProjectTreeCustomizablePropertyContext
    {
        string ItemName { get; }
    }

    public interface IProjectTreeCustomizablePropertyValues
    {
        ProjectTreeFlags Flags { get; }
        ProjectImageMoniker Icon { get; set; }
    }

    public interface IProjectTreePropertiesProvider
    {
        void CalculatePropertyValues(IProjectTreeCustomizablePropertyContext propertyContext, IProjectTreeCustomizablePropertyValues propertyValues);
    }
}
