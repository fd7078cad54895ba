/*
 * Describes one member of a property group, such as a single prefixed attribute, reusing the
 * group's declaring type, property type, options, attributes and Roslyn symbols.
 */
using System.Linq;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeGroupPropertyDescriptor : DesignTimePropertyDescriptorBase
    {
        public DesignTimePropertyGroupDescriptor PropertyGroup { get; }

        public string GroupMemberName { get; }

        /// <summary>
        /// The name joins group and member with a colon, so member Id of group Params becomes
        /// Params:Id.
        /// </summary>
        public DesignTimeGroupPropertyDescriptor(string name, DesignTimePropertyGroupDescriptor group)
            : base($"{group.Name}:{name}",
                   group.DeclaringType,
                   group.PropertyType,
                   group.MarkupOptions,
                   group.DataContextChangeAttributes,
                   group.DataContextManipulationAttribute,
                   group.AttachedPropertyAttribute,
                   group.RoslynFieldSymbol,
                   group.RoslynPropertySymbol) 
        {
            GroupMemberName = name;
            PropertyGroup = group;
        }

        /// <summary>
        /// Yields one markup name per group prefix: prefix data- with member Id gives data-Id. When
        /// the property is attached, the declaring type name and a dot come first.
        /// </summary>
        public override string[] GetPossibleMarkupNames() =>
            PropertyGroup.Prefixes.Select(
                    p => IsAttachedProperty
                        ? $"{DeclaringType.Name}.{p}{GroupMemberName}"
                        : $"{p}{GroupMemberName}")
                .ToArray();
    }
}
