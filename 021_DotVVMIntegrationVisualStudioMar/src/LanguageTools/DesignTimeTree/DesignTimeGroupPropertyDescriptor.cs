/*
 * Describes one member of a property group, named "Group:member". It copies the group's
 * data-context attributes, markup options, types and Roslyn symbols, so the member is resolved
 * like an ordinary property of the group's value type.
 */
using Microsoft.CodeAnalysis;
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree {
    public class DesignTimeGroupPropertyDescriptor : DesignTimePropertyDescriptorBase {
        public DesignTimePropertyGroupDescriptor PropertyGroup { get; }
        public string GroupMemberName { get; }
        public DesignTimeGroupPropertyDescriptor(string name, DesignTimePropertyGroupDescriptor group) : base($"{group.Name}:{name}", group.DataContextChangeAttributes, group.DataContextManipulationAttribute, group.MarkupOptions, group.PropertyType, group.DeclaringType) {
            GroupMemberName = name;
            PropertyGroup = group;
            RoslynFieldSymbol = group.RoslynFieldSymbol;
            RoslynPropertySymbol = group.RoslynPropertySymbol;
        }
    }
}
