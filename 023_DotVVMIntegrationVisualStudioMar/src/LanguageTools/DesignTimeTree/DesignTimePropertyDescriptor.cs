/*
 * Describes a single ordinary control property at design time and adds markup checks on top of the
 * shared descriptor base. Identity rests on the full name, which is the declaring type name plus
 * the property name. Two descriptors built from different symbols therefore compare equal when
 * those names match.
 */
using System.Diagnostics;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    [DebuggerDisplay("{debugView,nq}")]
    public sealed class DesignTimePropertyDescriptor : DesignTimePropertyDescriptorBase
    {
        public bool IsTemplate => PropertyType.IsAssignableTo(typeof(ITemplate));

        public bool AllowBinding => MarkupOptions.AllowBinding;

        public bool AllowHardCodedValue => MarkupOptions.AllowHardCodedValue;

        /// <summary>
        /// Templates always map to inner elements, whatever the markup options say.
        /// </summary>
        public bool IsElement => MarkupOptions.MappingMode.HasFlag(MappingMode.InnerElement) || IsTemplate;

        public bool AllowHtmlContent => PropertyType.Symbol.AllInterfaces.Any(i => i.EqualTo(typeof(IControlWithHtmlAttributes)));

        public DesignTimePropertyDescriptor(string name, DesignTimeTypeDescriptor declaringType, DesignTimeTypeDescriptor propertyType,
            MarkupOptionsAttribute markupOptions, DataContextChangeAttribute[] dataContextChangeAttributes,
            DataContextStackManipulationAttribute dataContextManipulationAttribute, AttachedPropertyAttribute attachedPropertyAttribute,
            IFieldSymbol roslynFieldSymbol, IPropertySymbol roslynPropertySymbol)
            : base(name, declaringType, propertyType, markupOptions, dataContextChangeAttributes, dataContextManipulationAttribute,
                attachedPropertyAttribute, roslynFieldSymbol, roslynPropertySymbol)
        {
        }

        /// <summary>
        /// Picks the symbol whose documentation is shown. If only one symbol exists, that one is
        /// used. Otherwise the one with the longer XML doc comment wins, and ties go to the field.
        /// </summary>
        public ISymbol GetRepresentativeSymbol()
        {
            if (RoslynFieldSymbol == null) return RoslynPropertySymbol;
            if (RoslynPropertySymbol == null) return RoslynFieldSymbol;
            return RoslynFieldSymbol.GetDocumentationCommentXml().Length >= RoslynPropertySymbol.GetDocumentationCommentXml().Length
                ? (ISymbol)RoslynFieldSymbol
                : RoslynPropertySymbol;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DesignTimePropertyDescriptor);
        }

        public bool Equals(DesignTimePropertyDescriptor property)
        {
            if (property == null) return false;
            if (ReferenceEquals(this, property)) return true;
            return property.FullName == FullName;
        }

        /// <summary>
        /// Hashing on FullName keeps the hash consistent with Equals.
        /// </summary>
        public override int GetHashCode() => FullName.GetHashCode();

        public override string ToString() => FullName;

        /// <summary>
        /// Attached properties are written with the declaring type, so Enabled declared on
        /// Validation yields Validation.Enabled. Other properties use the bare name.
        /// </summary>
        public override string[] GetPossibleMarkupNames() => new[] { IsAttachedProperty ? FullName : Name };
        private string debugView => FullName + " : " + PropertyType.Name;
    }
}
