// Stand-in for Visual Studio's HTML editor: schema interfaces, a small HTML schema (the standard element names, void
// elements, a few global attributes) and the schema manager that serves it; plus the editor's export host (WebEditor).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;

namespace Microsoft.WebTools.Languages.Shared.Schemas
{
    public enum SchemaValueKind
    {
        None,
        Enum,
        Boolean,
        String
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces
{
    public enum SchemaItemProperty { FriendlyName, TargetNamespace, Version }
    public enum ElementInfoProperty { Name, IsVoid, IsContainer, Deprecated, Obsolete, Description, Version }
    public enum AttributeInfoProperty { Name, Description, CategoryType, Deprecated, Obsolete, IsBoundable, IsExclusive, MultiValued, ValueKind, Version }

    public interface IHtmlItemDescription
    {
        string Description { get; }
        string Url { get; }
    }

    public interface IHtmlAttributeValueInfo
    {
        string Name { get; }
        IHtmlItemDescription Description { get; }
    }

    public interface IHtmlAttributeInfo
    {
        string Name { get; }
        string Prefix { get; }
        bool IsExclusive();
        IHtmlItemDescription Description { get; }
        IHtmlSchema SchemaItem { get; }
        string GetPropertyValue(AttributeInfoProperty aipv);
        bool IsPropertyValueEqual(AttributeInfoProperty aipv, string value, bool ignoreCase);
        IHtmlAttributeValueInfo GetValue(string value);
        ICollection<IHtmlAttributeValueInfo> GetValues();
    }

    public interface IHtmlElementInfo
    {
        string Name { get; }
        IHtmlItemDescription Description { get; }
        IHtmlSchema SchemaItem { get; }
        bool TransparentContentModel { get; }
        IHtmlAttributeInfo GetAttribute(string attributeName);
        IHtmlAttributeInfo GetAttribute(string prefix, string attributeName);
        ICollection<IHtmlAttributeInfo> GetAttributes();
        IHtmlElementInfo GetChild(string childName);
        ICollection<IHtmlElementInfo> GetChildren();
        string GetPropertyValue(ElementInfoProperty propertyType);
        bool IsPropertyValueEqual(ElementInfoProperty propertyType, string value, bool ignoreCase);
        bool IsContainer();
    }

    public interface IHtmlSchema
    {
        string Uri { get; }
        string File { get; }
        string FriendlyName { get; }
        bool IsHtml { get; }
        bool IsSupplemental { get; }
        IDictionary<string, IHtmlElementInfo> AllElements { get; }
        IHtmlElementInfo GetElementInfo(string name);
        ICollection<IHtmlElementInfo> GetTopLevelElements();
        string GetPropertyValue(SchemaItemProperty propertyType);
        bool IsPropertyValueEqual(SchemaItemProperty propertyType, string value, bool caseSensitive);
    }

    public interface IHtmlSchemaFileInfo
    {
        string Uri { get; }
        string File { get; }
        string FriendlyName { get; }
    }

    public interface IHtmlSchemaManager
    {
        IEnumerable<string> CustomAttributePrefixes { get; }
        IHtmlSchema GetSchema(string uri);
        IList<IHtmlSchemaFileInfo> GetSchemaList(Func<IHtmlSchema, bool> filter = null);
        string GetSchemaUri(string friendlyName);
        IEnumerable<IHtmlSchema> GetSupplementalSchemas(string customPrefix);
        IHtmlSchema LoadSchemaFile(string file);
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Schemas
{
    internal class ItemDescription : IHtmlItemDescription
    {
        public ItemDescription(string description, string url) { Description = description; Url = url; }
        public string Description { get; }
        public string Url { get; }
    }

    internal class HtmlAttributeInfo : IHtmlAttributeInfo
    {
        public HtmlAttributeInfo(HtmlSchema schema, string name) { SchemaItem = schema; Name = name; }
        public string Name { get; }
        public string Prefix => "";
        public bool IsExclusive() => false;
        /// <summary>
        /// Every attribute gets an empty description here, with null text and URL. Visual Studio's
        /// HTML schema carries the descriptions that its IntelliSense tooltips show.
        /// </summary>
        public IHtmlItemDescription Description => new ItemDescription(null, null);
        public IHtmlSchema SchemaItem { get; }
        public string GetPropertyValue(AttributeInfoProperty aipv) => aipv == AttributeInfoProperty.Name ? Name : null;
        public bool IsPropertyValueEqual(AttributeInfoProperty aipv, string value, bool ignoreCase)
            => string.Equals(GetPropertyValue(aipv), value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        public IHtmlAttributeValueInfo GetValue(string value) => null;
        /// <summary>
        /// No attribute has listed values in this stub, so no value list is offered, such as the
        /// type values of input. Visual Studio's schema supplies such values.
        /// </summary>
        public ICollection<IHtmlAttributeValueInfo> GetValues() => new IHtmlAttributeValueInfo[0];
    }

    internal class HtmlElementInfo : IHtmlElementInfo
    {
        private readonly HtmlSchema schema;
        private readonly bool isVoid;

        public HtmlElementInfo(HtmlSchema schema, string name, bool isVoid) { this.schema = schema; Name = name; this.isVoid = isVoid; }
        public string Name { get; }
        /// <summary>
        /// Elements have empty descriptions here as well, with null text and URL, while Visual
        /// Studio's schema describes each element.
        /// </summary>
        public IHtmlItemDescription Description => new ItemDescription(null, null);
        public IHtmlSchema SchemaItem => schema;
        public bool TransparentContentModel => Name == "a" || Name == "template";
        /// <summary>
        /// Every element knows only the eight global attributes here, matched without regard to
        /// case. Visual Studio's schema also gives element-specific attributes, such as href on a.
        /// </summary>
        public IHtmlAttributeInfo GetAttribute(string attributeName) => schema.GlobalAttributes.FirstOrDefault(a => string.Equals(a.Name, attributeName, StringComparison.OrdinalIgnoreCase));
        public IHtmlAttributeInfo GetAttribute(string prefix, string attributeName) => string.IsNullOrEmpty(prefix) ? GetAttribute(attributeName) : null;
        public ICollection<IHtmlAttributeInfo> GetAttributes() => schema.GlobalAttributes.ToList();
        public IHtmlElementInfo GetChild(string childName) => isVoid ? null : schema.GetElementInfo(childName);
        public ICollection<IHtmlElementInfo> GetChildren() => isVoid ? new List<IHtmlElementInfo>() : schema.AllElements.Values.ToList();
        public string GetPropertyValue(ElementInfoProperty propertyType)
            => propertyType == ElementInfoProperty.Name ? Name : propertyType == ElementInfoProperty.IsVoid ? (isVoid ? "true" : "false") : null;
        public bool IsPropertyValueEqual(ElementInfoProperty propertyType, string value, bool ignoreCase)
            => string.Equals(GetPropertyValue(propertyType), value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        public bool IsContainer() => !isVoid;
    }

    /// <summary>The HTML schema: the standard element names, with the void ones marked.</summary>
    public class HtmlSchema : IHtmlSchema
    {
        public const string HtmlUri = "http://schemas.microsoft.com/intellisense/html";
        private static readonly string[] Void = { "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr" };
        private static readonly string[] Containers =
        {
            "a", "abbr", "address", "article", "aside", "audio", "b", "bdi", "bdo", "blockquote", "body", "button", "canvas", "caption",
            "cite", "code", "colgroup", "data", "datalist", "dd", "del", "details", "dfn", "dialog", "div", "dl", "dt", "em", "fieldset",
            "figcaption", "figure", "footer", "form", "h1", "h2", "h3", "h4", "h5", "h6", "head", "header", "html", "i", "iframe", "ins",
            "kbd", "label", "legend", "li", "main", "map", "mark", "menu", "meter", "nav", "noscript", "object", "ol", "optgroup", "option",
            "output", "p", "picture", "pre", "progress", "q", "s", "samp", "script", "section", "select", "small", "span", "strong", "style",
            "sub", "summary", "sup", "table", "tbody", "td", "template", "textarea", "tfoot", "th", "thead", "time", "title", "tr", "u", "ul",
            "var", "video"
        };
        private static readonly string[] Globals = { "id", "class", "style", "title", "lang", "dir", "hidden", "tabindex" };

        public HtmlSchema()
        {
            AllElements = Void.Select(n => (IHtmlElementInfo)new HtmlElementInfo(this, n, true))
                .Concat(Containers.Select(n => new HtmlElementInfo(this, n, false)))
                .ToDictionary(e => e.Name, StringComparer.OrdinalIgnoreCase);
            GlobalAttributes = Globals.Select(n => (IHtmlAttributeInfo)new HtmlAttributeInfo(this, n)).ToList();
        }

        internal IList<IHtmlAttributeInfo> GlobalAttributes { get; }
        public string Uri => HtmlUri;
        public string File => "html.xsd";
        public string FriendlyName => "HTML5";
        public bool IsHtml => true;
        public bool IsSupplemental => false;
        public IDictionary<string, IHtmlElementInfo> AllElements { get; }
        public IHtmlElementInfo GetElementInfo(string name) => name != null && AllElements.TryGetValue(name, out var e) ? e : null;
        public ICollection<IHtmlElementInfo> GetTopLevelElements() => new[] { AllElements["html"] };
        public string GetPropertyValue(SchemaItemProperty propertyType) => propertyType == SchemaItemProperty.FriendlyName ? FriendlyName : null;
        public bool IsPropertyValueEqual(SchemaItemProperty propertyType, string value, bool caseSensitive)
            => string.Equals(GetPropertyValue(propertyType), value, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Serves the HTML schema under its URI.</summary>
    public class HtmlSchemaManager : IHtmlSchemaManager, IHtmlSchemaFileInfo
    {
        private readonly HtmlSchema html = new HtmlSchema();
        public IEnumerable<string> CustomAttributePrefixes => new string[0];
        public IHtmlSchema GetSchema(string uri) => string.Equals(uri, HtmlSchema.HtmlUri, StringComparison.OrdinalIgnoreCase) ? html : null;
        public IList<IHtmlSchemaFileInfo> GetSchemaList(Func<IHtmlSchema, bool> filter = null) => filter == null || filter(html) ? new List<IHtmlSchemaFileInfo> { this } : new List<IHtmlSchemaFileInfo>();
        public string GetSchemaUri(string friendlyName) => friendlyName == html.FriendlyName ? html.Uri : null;
        public IEnumerable<IHtmlSchema> GetSupplementalSchemas(string customPrefix) => new IHtmlSchema[0];
        public IHtmlSchema LoadSchemaFile(string file) => file == html.File ? html : null;
        string IHtmlSchemaFileInfo.Uri => html.Uri;
        string IHtmlSchemaFileInfo.File => html.File;
        string IHtmlSchemaFileInfo.FriendlyName => html.FriendlyName;
    }
}

namespace Microsoft.WebTools.Languages.Shared.Editor.Host
{
    /// <summary>The editor's composition: exports are looked up once and cached.</summary>
    public static class WebEditor
    {
        private static readonly IDictionary<Type, object> s_cachedExports = new Dictionary<Type, object>();

        /// <summary>The composition the host built; set by the host.</summary>
        public static ExportProvider ExportProvider { get; set; }
        public static ICompositionService CompositionService { get; set; }

        public static T GetCachedExport<T>() where T : class
        {
            lock (s_cachedExports)
            {
                if (s_cachedExports.TryGetValue(typeof(T), out var cached))
                    return (T)cached;
                T value = ExportProvider?.GetExportedValueOrDefault<T>();
                if (value == null && typeof(T) == typeof(IHtmlSchemaManager))
                    value = (T)(object)new Microsoft.WebTools.Languages.Html.Editor.Schemas.HtmlSchemaManager();
                if (value != null)
                    s_cachedExports[typeof(T)] = value;
                return value;
            }
        }
    }
}

namespace Microsoft.Web.Editor.Host
{
    /// <summary>The same composition under the older editor's name.</summary>
    public static class WebEditor
    {
        public static ExportProvider ExportProvider => Microsoft.WebTools.Languages.Shared.Editor.Host.WebEditor.ExportProvider;
        public static ICompositionService CompositionService => Microsoft.WebTools.Languages.Shared.Editor.Host.WebEditor.CompositionService;
    }
}
