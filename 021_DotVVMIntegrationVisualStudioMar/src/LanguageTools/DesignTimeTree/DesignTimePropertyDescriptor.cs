/*
 * Describes a control property taken from Roslyn symbols. The source is either a C# property or a
 * static field whose name, attributes and companion property are resolved with the "Property"
 * suffix. Markup capabilities come from the property's type and its markup options. Equality,
 * hashing and ToString all use FullName only, so descriptors with the same declaring type name and
 * property name are interchangeable in sets and dictionaries.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using System.Diagnostics;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree {
    [DebuggerDisplay("{" + nameof(debugView) + ",nq}")]
    public sealed class DesignTimePropertyDescriptor : DesignTimePropertyDescriptorBase {
        public bool IsTemplate { get {
                return PropertyType.IsAssignableTo(typeof(ITemplate));
            } }
        public bool AllowBinding { get {
                return MarkupOptions.AllowBinding;
            } }
        public bool AllowHardCodedValue { get {
                return MarkupOptions.AllowHardCodedValue;
            } }
        public bool IsElement { get {
                // A property maps to an inner element when its mapping mode has the InnerElement
                // flag or when its type is a template.
                return MarkupOptions.MappingMode.HasFlag(MappingMode.InnerElement) || IsTemplate;
            } }
        public bool AllowHtmlContent { get {
                // AllInterfaces includes inherited interfaces, so implementing the interface
                // through a base type also counts.
                return PropertyType.Symbol.AllInterfaces.Any(i => i.EqualTo(typeof(IControlWithHtmlAttributes)));
            } }
        public DesignTimePropertyDescriptor(IPropertySymbol property) : base(property.Name, property.GetAttributes(), property.Type, property.ContainingType) {
            RoslynPropertySymbol = property;
        }
        public DesignTimePropertyDescriptor(IFieldSymbol field) : base(DesignTimeControlAttributeDescriptor.GetName(field, "Property"), DesignTimeControlAttributeDescriptor.GetAllApplicableAttributes(field, "Property"), GetPropertyType(field), field.ContainingType) {
            RoslynFieldSymbol = field;
            RoslynPropertySymbol = DesignTimeControlAttributeDescriptor.GetAttachedProperty(field, "Property");
        }
        /// <summary>
        /// Resolves the type in order. First comes the type of the companion C# property found by
        /// GetAttachedProperty. Next is the single constructor argument of
        /// AttachedPropertyAttribute. Last is the final entry of the containing type's BaseTypes().
        /// </summary>
        private static ITypeSymbol GetPropertyType(IFieldSymbol field) {
            var property = DesignTimeControlAttributeDescriptor.GetAttachedProperty(field, "Property");
            if (property != null) return property.Type;
            var attr = field.GetAttributes().FirstOrDefault(a => a.AttributeClass.EqualTo(typeof(AttachedPropertyAttribute)));
            if (attr != null) {
                if (attr.ConstructorArguments.Length == 1)
                    return (ITypeSymbol)attr.ConstructorArguments[0].Value;
            }
            return field.ContainingType.BaseTypes().Last();
        }
        public ISymbol GetRepresentativeSymbol() {
            if (RoslynFieldSymbol == null)  return RoslynPropertySymbol;
            if (RoslynPropertySymbol == null)  return RoslynFieldSymbol;
            // Returns whichever symbol has the longer XML doc comment, and a tie goes to the
            // field; for example, field doc length 120 against property 80 yields the field.
            return RoslynFieldSymbol.GetDocumentationCommentXml().Length >= RoslynPropertySymbol.GetDocumentationCommentXml().Length
                 ? RoslynFieldSymbol
                 : (ISymbol)RoslynPropertySymbol;
        }
        public override bool Equals(object obj) {
            return Equals(obj as DesignTimePropertyDescriptor);
        }
        public bool Equals(DesignTimePropertyDescriptor property) {
            if (property == null)
                return false;
            if (ReferenceEquals(this, property)) return true;
            // Only FullName is compared; types and symbols are ignored.
            return property.FullName == FullName;
        }
        public override int GetHashCode() {
            return FullName.GetHashCode();
        }
        public override string ToString() {
            return FullName;
        }
        private string debugView { get {
                return $"{FullName} : {PropertyType.Name}";
            } }
    }
}
