using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Html.Editor.Schemas.Interfaces;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Editor.Completion.Html;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using Microsoft.CodeAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.Web.Editor.Host;
using System.Collections;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    /// <summary>
    /// Wraps another element info obtained through ElementInfoGetter and lets Attributes,
    /// SuppressContent and the description overrides take precedence over it; every member
    /// tolerates a null underlying info.
    /// </summary>
    public class DotvvmElementInfo: IHtmlElementInfo
    {
        public Func<IHtmlElementInfo> ElementInfoGetter { get; set; }

        /// <summary>Flag not to create child elements infos</summary>
        public bool SuppressContent { get; set; } = false;
        /// <summary>Override of element description from documentation resolving</summary>
        public Lazy<string> DescriptionOverride { get; set; } = null;
        /// <summary>Link to the documentation</summary>
        public string LinkOverride { get; set; }
        /// <summary>Dothtml attributes list | <see cref="GetAttribute(string)"/> and related</summary>
        public List<IHtmlAttributeInfo> Attributes { get; set; } = null;


        /// <summary>
        /// Constructs element info resolved by the element's tag name
        /// </summary>
        /// <param name="e">Target element</param>
        public DotvvmElementInfo(ElementNode e)
        {
            // Default resolution uses the tag name as it stands; the chained constructors below
            // replace this getter, so it is discarded.
            ElementInfoGetter = CachedElementInfo(e, f => f.Name);
        }

        /// <summary>
        /// Custom tag name resolve
        /// </summary>
        /// <param name="e">Target element</param>
        /// <param name="eqTagName">Transforming method</param>
        public DotvvmElementInfo(ElementNode e, Func<ElementNode, string> eqTagName) : this(e)
        {
            // Runs after this(e), so this getter overwrites the one set by the base constructor.
            ElementInfoGetter = CachedElementInfo(e, eqTagName);
        }

        /// <summary>
        /// Constant tag name resolve
        /// </summary>
        /// <param name="e">Target element</param>
        /// <param name="eqTagName">Constant tag name</param>
        public DotvvmElementInfo(ElementNode e, string eqTagName): this(e)
        {
            ElementInfoGetter = CachedElementInfo(e, _ => eqTagName);
        }

        /// <summary>
        /// Creates element info from external specified resolver to use degenerated services
        /// </summary>
        /// <param name="info">External resolver</param>
        public DotvvmElementInfo(IHtmlElementInfo info)
        {
            // No caching is needed here because the same instance is always returned.
            ElementInfoGetter = new Func<IHtmlElementInfo>(() => info);
        }

        /// <summary>
        /// Creates element-agnostic caching method to remember last resolved element by its dothtml tag
        /// </summary>
        /// <param name="element">target element</param>
        /// <param name="elementName">eqTagName method</param>
        /// <returns>cache method from general (<see cref="ElementNode"/>) to specific <see cref="IHtmlElementInfo"/></returns>
        public static Func<IHtmlElementInfo> CachedElementInfo(ElementNode element, Func<ElementNode, string> elementName)
        {
            // lastName starts null, so the first call whose name is non-null always resolves; if
            // the name function returns null, the first call returns the still-null cached info
            // without resolving.
            string lastName = null;
            IHtmlElementInfo lastElementInfo = null;
            return () =>
            {
                var name = elementName(element);
                // Resolution is redone only when the computed name changes, e.g. after the tag is
                // renamed in the editor; an unchanged name returns the earlier result, even a null
                // one.
                if (name == lastName)
                    return lastElementInfo;
                else
                    return lastElementInfo = ElementInfo(element, lastName = name);
            };
        }

        /// <summary>
        /// Method resolving element only by its dothtml name - uses schema children preferrably
        /// </summary>
        /// <param name="element">Specified element</param>
        /// <param name="elementName">Dothtml element name</param>
        /// <returns>Element resolved by schema</returns>
        public static IHtmlElementInfo ElementInfo(ElementNode element, string elementName)
        {
            // The parent's schema entry is tried first so that a child allowed by the parent is
            // preferred over a global element of the same name.
            var result = Schema.GetElementInfo(element.Parent)?.GetChild(elementName);
            if (result != null)
                return result;

            // DotvvmElementInfo ancestors are skipped so the schema comes from a plain schema
            // element and lookup does not recurse into wrapped infos; with no such ancestor the
            // standard HTML schema is used.
            var schema = 
                element.Ancestors().Select(p => Schema.GetElementInfo(p)).FirstOrDefault(p => p != null && !(p is DotvvmElementInfo))?.SchemaItem ??
                WebEditor.GetCachedExport<IHtmlSchemaManager>().GetSchema("http://schemas.microsoft.com/intellisense/html");

            // An unknown name falls back to the "template" element, so completion still gets an
            // info when the schema does not know the tag.
            if (schema != null)
                result = schema.GetElementInfo(elementName) ?? schema.GetElementInfo("template");
            
            return result;
        }

        // Helpers

        protected IHtmlElementInfo ElementInfo() => ElementInfoGetter();


        /// <summary>
        /// <see cref="IHtmlItemDescription"/> presenting documentation and helptext
        /// </summary>
        public IHtmlItemDescription Description => new HtmlItemDescription(DescriptionOverride, LinkOverride);

        /// <summary>
        /// Dothtml element name - tag name without namespace or last part after last dot
        /// </summary>
        public string Name => ElementInfo()?.Name;
        /// <summary>
        /// Html schema of the resolved element
        /// </summary>
        public IHtmlSchema SchemaItem => ElementInfo()?.SchemaItem;

        /// <summary>Transparent content model of the resolved element</summary>
        public bool TransparentContentModel => ElementInfo()?.TransparentContentModel ?? false;

        /// <summary>
        /// Returns element attribute by its name - first look to the <see cref="Attributes"/> and then resolve by schema
        /// </summary>
        /// <param name="attributeName">attribute name</param>
        public IHtmlAttributeInfo GetAttribute(string attributeName) =>
            Attributes?.FirstOrDefault(a => a.Name == attributeName) ??
            ElementInfo()?.GetAttribute(attributeName);

        /// <summary>
        /// Returns element attribute by its name and prefix - first look to the <see cref="Attributes"/> and then resolve by schema
        /// </summary>
        /// <param name="attributeName">attribute name</param>
        public IHtmlAttributeInfo GetAttribute(string prefix, string attributeName) =>
            Attributes?.FirstOrDefault(a => a.Prefix == prefix && a.Name == attributeName) ??
            (prefix == "html" ? GetAttribute(attributeName) : ElementInfo()?.GetAttribute(prefix, attributeName));

        /// <summary>
        /// Return all attributes available on current element
        /// </summary>
        public ICollection<IHtmlAttributeInfo> GetAttributes() => ElementInfo()?.GetAttributes();

        /// <summary>
        /// Get child element by its name - used for intellisense hinting in subelement order
        /// </summary>
        public IHtmlElementInfo GetChild(string childName) =>  SuppressContent ? null : ElementInfo()?.GetChild(childName);

        /// <summary>
        /// Get all element children - used for intellisense hinting in subelement order
        /// </summary>
        public ICollection<IHtmlElementInfo> GetChildren() => SuppressContent ? new IHtmlElementInfo[0] : ElementInfo()?.GetChildren();

        /// <summary>
        /// Used for ElementInfoProperty resolution
        /// </summary>
        public string GetPropertyValue(ElementInfoProperty propertyType) => ElementInfo()?.GetPropertyValue(propertyType);

        /// <summary>
        /// True when element is container
        /// </summary>
        public bool IsContainer() => !SuppressContent && (ElementInfo()?.IsContainer() ?? true);

        public bool IsPropertyValueEqual(ElementInfoProperty eipv, string value, bool ignoreCase)
        {
            // HasContent equal to "true" is always reported, whatever the underlying info says, so
            // every wrapped element is treated as able to hold content.
            if (eipv == ElementInfoProperty.HasContent && value.Equals("true", StringComparison.OrdinalIgnoreCase))
                return true;
            // A missing underlying info compares as not equal.
            return ElementInfo()?.IsPropertyValueEqual(eipv, value, ignoreCase) ?? false;
        }
    }

    /// <summary>
    /// Attribute info for attribute - exposure for given <see cref="DesignTimeControlAttributeDescriptor"/>
    /// </summary>
    public class DotvvmAttributeInfo : IHtmlAttributeInfo
    {
        /// <summary>
        /// The description text is read lazily from the Roslyn property or field summary, so
        /// documentation is fetched only when a tooltip asks for it.
        /// </summary>
        public DotvvmAttributeInfo(IHtmlElementInfo parentElement, DesignTimePropertyDescriptorBase property, string name = null, string doclink = null)
        {
            SchemaItem = parentElement.SchemaItem;
            Name = name ?? property.Name;
            Description = new HtmlItemDescription(new Lazy<string>(
                () => property.RoslynPropertySymbol?.GetSummaryComment() ?? property.RoslynFieldSymbol?.GetSummaryComment()), doclink);
            // Delegate-typed properties are reported as events.
            IsEvent = property.PropertyType.IsAssignableTo(typeof(Delegate));
            MultiValue = IsMultivalue(property);
            DesignTimeProperty = property;
        }

        /// <summary>
        /// Treated as multi-value: names ending with CssClass, enumerable types and enums marked
        /// with FlagsAttribute.
        /// </summary>
        private static bool IsMultivalue(DesignTimePropertyDescriptorBase prop)
        {
            return prop.Name.EndsWith("CssClass", StringComparison.Ordinal) || prop.PropertyType.IsAssignableTo(typeof(IEnumerable)) ||
                prop.PropertyType.Symbol.TypeKind == TypeKind.Enum && prop.PropertyType.Symbol.GetAttributes().Any(a => a.AttributeClass.Name == "FlagsAttribute");
        }

        /// <summary>
        /// Method for attribute values type resolution - always returns an empty non-xml type
        /// </summary>
        public void GetBaseTypeInfo(out string baseTypeName, out bool isXmlSchemaType)
        {
            isXmlSchemaType = false;
            baseTypeName = "";
        }

        /// <summary>
        /// Description of the attribute
        /// </summary>
        public IHtmlItemDescription Description { get; set; }

        /// <summary>
        /// True when the property is of xml type
        /// </summary>
        public bool IsXmlSchemaType { get => false; }

        /// <summary>
        /// Name of bound property
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Prefix of bound property
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// Schema item of parent element at the moment of element resolution
        /// </summary>
        public IHtmlSchema SchemaItem { get; set; }

        /// <summary>
        /// Property value method
        /// </summary>
        public string GetPropertyValue(AttributeInfoProperty aipv)
        {
            // Values are returned as strings because the HTML editor compares them through
            // IsPropertyValueEqual.
            switch (aipv)
            {
                case AttributeInfoProperty.Name: return Name;
                case AttributeInfoProperty.DefaultValue: return "";
                case AttributeInfoProperty.Entities: // not supported
                case AttributeInfoProperty.XmlSchemaType:
                    return "false";
                case AttributeInfoProperty.Description: return Description.Description;
                case AttributeInfoProperty.HyperlinkDescription: return null; // there should not be link to other pages..
                case AttributeInfoProperty.MultiValue: return MultiValue ? "true" : "false";
                case AttributeInfoProperty.Namespace: return "false";
                case AttributeInfoProperty.Event: return IsEvent ? "event" : null;
                case AttributeInfoProperty.IsObsolete: return "false";
                default: return "";
            }
        }

        /// <summary>
        /// MultiValue determines whether class manually support multi-value - defaults to false
        /// </summary>
        public bool MultiValue { get; set; }

        /// <summary>
        /// Determines whether the attribute is an event - hidden and not supporting 2-way
        /// </summary>
        public bool IsEvent { get; set; }

        /// <summary>
        /// Reference to the bound <see cref="DesignTimePropertyDescriptorBase"/> for proper modification
        /// </summary>
        public DesignTimePropertyDescriptorBase DesignTimeProperty { get; set; }

        /// <summary>
        /// Determines whether sibling attributes can't be used in the tag
        /// </summary>
        public bool IsExclusive { get; set; }

        /// <summary>
        /// Values of the attribute by their names
        /// </summary>
        public Dictionary<string, IHtmlAttributeValueInfo> Values { get; set; }

        /// <summary>
        /// Value of given name
        /// </summary>
        public IHtmlAttributeValueInfo GetValue(string value)
        {
            IHtmlAttributeValueInfo result = null;
            // A null Values dictionary yields null for every name.
            Values?.TryGetValue(value, out result);
            return result;
        }

        /// <summary>
        /// All values
        /// </summary>
        public ICollection<IHtmlAttributeValueInfo> GetValues() => ((ICollection<IHtmlAttributeValueInfo>)Values?.Values ?? new IHtmlAttributeValueInfo[0]);

        /// <summary>
        /// Compares the given property value of the attribute with the specified value
        /// </summary>
        public bool IsPropertyValueEqual(AttributeInfoProperty aipv, string value, bool ignoreCase)
        {
            // A null property value, such as HyperlinkDescription or a non-event's Event, never
            // equals anything.
            return GetPropertyValue(aipv)?.Equals(value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) ?? false;
        }

        bool IHtmlAttributeInfo.IsExclusive()
        {
            return IsExclusive;
        }
    }
}
