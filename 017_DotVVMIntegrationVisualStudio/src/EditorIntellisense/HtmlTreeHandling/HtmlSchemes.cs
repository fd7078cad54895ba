/*
 * Adapts design-time control property descriptors to the HTML editor's attribute-info interface.
 * DotvvmAttributeInfo takes its schema from the parent element, and its name, lazy documentation,
 * event flag and multi-value flag from the property. GetPropertyValue then reports these to the
 * editor as strings. HtmlItemDescription holds the lazily computed description text, trimmed
 * whenever it is read, together with a documentation URL.
 */
using DotVVM.Integration.VisualStudio.Diagnostics;
using Microsoft.CodeAnalysis;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;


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
        /// <summary>
        /// A non-null name overrides property.Name. The summary comment is read only when
        /// Description is first accessed, using the Roslyn property symbol when there is one and
        /// the field symbol otherwise. Values is not set here and stays null until assigned.
        /// </summary>
        public DotvvmAttributeInfo(IHtmlElementInfo parentElement, DesignTimePropertyDescriptorBase property, string name = null, string doclink = null)
        {
            SchemaItem = parentElement.SchemaItem;
            Name = name ?? property.Name;
            Description = new HtmlItemDescription(new Lazy<string>(() => property.RoslynPropertySymbol?.GetSummaryComment() ?? property.RoslynFieldSymbol?.GetSummaryComment()), doclink);
            IsEvent =  property.PropertyType.IsAssignableTo(typeof(Delegate));
            MultiValue = IsMultivalue(property);
            DesignTimeProperty = property;
        }

        /// <summary>
        /// A property counts as multi-value in three cases: its name ends in "CssClass" (ordinal,
        /// case-sensitive), its type is assignable to IEnumerable, or its type is an enum carrying
        /// an attribute named FlagsAttribute. For example, "ItemCssClass" qualifies by name alone.
        /// The attribute check compares only the simple class name, not the namespace.
        /// </summary>
        private static bool IsMultivalue(DesignTimePropertyDescriptorBase prop)
        {
            if (prop.Name.EndsWith("CssClass", StringComparison.Ordinal) || prop.PropertyType.IsAssignableTo(typeof(System.Collections.IEnumerable)))
                return true;
            else if (prop.PropertyType.Symbol.TypeKind == TypeKind.Enum && ((ISymbol)prop.PropertyType.Symbol).GetAttributes().Any(a => ((ISymbol)a.AttributeClass).Name == "FlagsAttribute"))
                return true;
            return false;
        }

        public void GetBaseTypeInfo(out string baseTypeName, out bool isXmlSchemaType)
        {
            isXmlSchemaType = false;
            baseTypeName = "";
        }

        /// <summary>
        /// Booleans are returned as "true" or "false". Note returns null, and Type returns null for
        /// non-events. Any property not listed yields an empty string. A null result makes
        /// IsPropertyValueEqual false for every value.
        /// </summary>
        public string GetPropertyValue(AttributeInfoProperty aipv)
        {
            switch (aipv)
            {
                case AttributeInfoProperty.Name:
                    return Name;
                case AttributeInfoProperty.EditUrl:
                    return "";
                case AttributeInfoProperty.Deprecated:
                case AttributeInfoProperty.Obsolete:
                    return "false";
                case AttributeInfoProperty.Description:
                    return Description.Description;
                case AttributeInfoProperty.Note:
                    return null;
                case AttributeInfoProperty.MultiValue:
                    return MultiValue ? "true" : "false";
                case AttributeInfoProperty.NoEntities:
                    return "false";
                case AttributeInfoProperty.Type:
                    return IsEvent ? "event" : null;
                case AttributeInfoProperty.ReadOnly:
                    return "false";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns null when Values is unset or the key is missing.
        /// </summary>
        public IHtmlAttributeValueInfo GetValue(string value)
        {
            IHtmlAttributeValueInfo attrInfo = null;
            Values?.TryGetValue(value, out attrInfo);
            return attrInfo;
        }

        /// <summary>
        /// A non-null dictionary gives its live value collection. Otherwise a zero-length
        /// fixed-size array is returned.
        /// </summary>
        public ICollection<IHtmlAttributeValueInfo> GetValues()
        {
            var collection = Values?.Values;
            return collection ?? new IHtmlAttributeValueInfo[0];
        }

        /// <summary>
        /// For example, MultiValue true compared with "TRUE" and ignoreCase set gives true; with
        /// ignoreCase false it gives false.
        /// </summary>
        public bool IsPropertyValueEqual(AttributeInfoProperty aipv, string value, bool ignoreCase)
        {
            return GetPropertyValue(aipv)?.Equals(value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) ?? false;
        }

        /// <summary>
        /// The interface method is implemented explicitly because the class already has a property
        /// named IsExclusive.
        /// </summary>
        bool IHtmlAttributeInfo.IsExclusive()
        {
            return IsExclusive;
        }
    }
    public class HtmlItemDescription : IHtmlItemDescription
    {
        private Lazy<string> description;
        /// <summary>
        /// Null when no Lazy was supplied or when it produces null. The Lazy computes its text
        /// once, but Trim runs on every read.
        /// </summary>
        public string Description => description?.Value?.Trim();

        public string Url { get; }

        /// <summary>
        /// Wraps d.Description in a Lazy, so the source description is read only on first access,
        /// and d stays referenced until then.
        /// </summary>
        public HtmlItemDescription(IHtmlItemDescription d) : this(new Lazy<string>(() => d.Description), d.Url)
        { }

        /// <summary>
        /// Leaves both the description and Url null, so Description returns null.
        /// </summary>
        public HtmlItemDescription() 
        { }
        public HtmlItemDescription(Lazy<string> desc, string url)
        {
            Url = url;
            description = desc;
        }
    }

}
