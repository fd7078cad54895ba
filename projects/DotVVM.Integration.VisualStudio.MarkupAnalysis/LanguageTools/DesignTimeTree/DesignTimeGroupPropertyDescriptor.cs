/*
 * Describes one member of a property group at design time by copying the group's declaring type,
 * property type, options, attributes and symbols, and by naming the member after both the group
 * and itself.
 */
using Microsoft.CodeAnalysis;
using System.Linq;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeGroupPropertyDescriptor : DesignTimePropertyDescriptorBase, IPropertyDescriptor
    {
        public new DesignTimePropertyGroupDescriptor PropertyGroup { get; }
        
        public string GroupMemberName { get; }

        /// <summary>
        /// The name passed to the base is group name, colon, member name; for example, group
        /// Attributes with member class gives Attributes:class.
        /// </summary>
        public DesignTimeGroupPropertyDescriptor(string name, DesignTimePropertyGroupDescriptor group) : base(
            group.Name + ':' + name,
            group.DeclaringType,
            group.PropertyType,
            group.MarkupOptions,
            group.DataContextChangeAttributes,
            group.DataContextManipulationAttribute,
            group.AttachedPropertyAttribute,
            group.ObsoleteAttribute,
            group.RoslynFieldSymbol,
            group.RoslynPropertySymbol
            )
        {
            GroupMemberName = name;
            PropertyGroup = group;
        }

        /// <summary>
        /// One markup name per group prefix: prefix p and member class give pclass, or
        /// DeclaringType.pclass when the group is attached, using the declaring type's name.
        /// </summary>
        public override string[] GetPossibleMarkupNames() => PropertyGroup.Prefixes.Select(p => IsAttachedProperty ? $"{DeclaringType.Name}.{p}{GroupMemberName}" : p + GroupMemberName).ToArray();
    }
}
