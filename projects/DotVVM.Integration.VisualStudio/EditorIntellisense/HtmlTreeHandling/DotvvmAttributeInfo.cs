/*
 * Exposes a DotVVM design-time property to the HTML editor as an attribute description, so
 * completion and tooltips can list it. The constructor takes the schema from the parent element
 * and uses the given name or else the property's name. It builds a lazily read doc summary and
 * flags the property as an event when its type is a delegate. It also decides whether the
 * attribute takes several values. GetPropertyValue answers the editor's queries mostly with fixed
 * strings. The Values dictionary is assigned from outside and backs GetValue and GetValues; when
 * it is unset, both answer with null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using Microsoft.CodeAnalysis;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Shared.Editor.Text;
using Microsoft.WebTools.Languages.Shared.Schemas;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class DotvvmAttributeInfo : IHtmlAttributeInfo
    {
        public IHtmlItemDescription Description { get; set; }
        public bool IsXmlSchemaType => false;

        public string Name { get; set; }

        public string Prefix { get; set; }

        public IHtmlSchema SchemaItem { get; set; }

        public bool MultiValue { get; set; }

        public bool IsEvent { get; set; }

        public DesignTimePropertyDescriptorBase DesignTimeProperty { get; set; }

        public bool IsExclusive { get; set; }

        public Dictionary<string, IHtmlAttributeValueInfo> Values { get; set; }

        public DotvvmAttributeInfo(IHtmlElementInfo parentElement, DesignTimePropertyDescriptorBase property,
            string name = null, string doclink = null)
        {
            SchemaItem = parentElement.SchemaItem;
            Name = name ?? property.Name;
            // The Lazy defers reading the Roslyn summary until a description is actually shown. It
            // tries the property symbol first and then the field symbol, and yields null when
            // neither exists.
            Description = new HtmlItemDescription(new Lazy<string>(() => property.RoslynPropertySymbol?.GetSummaryComment() ?? property.RoslynFieldSymbol?.GetSummaryComment()), doclink);
            // The comparison with true makes a null PropertyType count as not an event, instead of
            // failing.
            IsEvent = property.PropertyType?.IsAssignableTo(typeof(Delegate)) == true ;
            MultiValue = IsMultivalue(property);
            DesignTimeProperty = property;
        }

        /// <summary>
        /// Counts as multi-valued when the name ends in "CssClass" (ordinal, so case-sensitive),
        /// when the type is assignable to IEnumerable, or when it is an enum marked with
        /// FlagsAttribute. Because &amp;&amp; binds tighter than ||, the enum check is a single
        /// third alternative.
        /// </summary>
        private static bool IsMultivalue(DesignTimePropertyDescriptorBase prop)
        {
            return prop.Name.EndsWith("CssClass", StringComparison.Ordinal) ||
                   prop.PropertyType?.IsAssignableTo(typeof(System.Collections.IEnumerable)) == true ||
                   prop.PropertyType?.Symbol.TypeKind == TypeKind.Enum && prop.PropertyType.Symbol.GetAttributes()
                       .Any(a => a.AttributeClass!.Name == "FlagsAttribute");
        }

        public void GetBaseTypeInfo(out string baseTypeName, out bool isXmlSchemaType)
        {
            isXmlSchemaType = false;
            baseTypeName = "";
        }

        public string GetPropertyValue(AttributeInfoProperty aipv)
        {
            switch (aipv)
            {
                case AttributeInfoProperty.Name:
                    return this.Name;
                case AttributeInfoProperty.Version:
                    return "";
                case AttributeInfoProperty.Deprecated:
                    return "false";
                case AttributeInfoProperty.Obsolete:
                    return "false";
                case AttributeInfoProperty.Description:
                    return Description.Description;
                case AttributeInfoProperty.ValueKind:
                    return null;
                case AttributeInfoProperty.MultiValued:
                    // The editor expects the strings "true" and "false" here, not a bool.
                    return !MultiValue ? "false" : "true";
                case AttributeInfoProperty.IsExclusive:
                    return "false";
                case AttributeInfoProperty.CategoryType:
                    // Delegate-typed properties are placed in the "event" category. Every other
                    // property gets null, meaning no category.
                    return IsEvent ? "event" : null;
                case AttributeInfoProperty.IsBoundable:
                    return "false";
                default:
                    return "";
            }
        }

        public IHtmlAttributeValueInfo GetValue(string value)
        {
            IHtmlAttributeValueInfo descr = null;
            // A null Values dictionary or an unknown value both leave descr null, so the caller
            // gets null rather than an exception.
            Values?.TryGetValue(value, out descr);
            return descr;
        }

        public ICollection<IHtmlAttributeValueInfo> GetValues()
        {
            var val = Values?.Values;
            // Falls back to an empty array so that callers can always enumerate the result.
            return (ICollection<IHtmlAttributeValueInfo>)val ?? Array.Empty<IHtmlAttributeValueInfo>();
        }

        public bool IsPropertyValueEqual(AttributeInfoProperty aipv, string value, bool ignoreCase)
        {
            // When GetPropertyValue returns null, for example for ValueKind, the comparison yields
            // false instead of throwing.
            return GetPropertyValue(aipv)?.Equals(value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) ?? false;
        }

        /// <summary>
        /// An explicit interface implementation is needed because the interface method has the same
        /// name as the IsExclusive property.
        /// </summary>
        bool IHtmlAttributeInfo.IsExclusive()
        {
            return IsExclusive;
        }
    }
}
