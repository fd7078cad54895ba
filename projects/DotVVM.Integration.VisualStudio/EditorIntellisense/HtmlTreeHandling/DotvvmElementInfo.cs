/*
 * Supplies element info for dothtml elements by delegating to an underlying schema info that
 * ElementInfoGetter resolves lazily, while local settings override parts of it. Locally listed
 * Attributes win over schema attributes, SuppressContent hides all children, and the two override
 * properties replace the description. The underlying info comes from the parent's info, then the
 * nearest ancestor info that is not a DotvvmElementInfo, then the shared HTML schema, falling back
 * to its template element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Html;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Shared.Editor.Host;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class DotvvmElementInfo : IHtmlElementInfo
    {
        public Func<IHtmlElementInfo> ElementInfoGetter { get; set; }

        public bool SuppressContent { get; set; }
        public Lazy<string> DescriptionOverride { get; set; }
        public string LinkOverride { get; set; }
        public List<IHtmlAttributeInfo> Attributes { get; set; }

        public DotvvmElementInfo(ElementNode e)
        {
            // The node's current name is read on each call, so a renamed tag resolves to different
            // schema info.
            ElementInfoGetter = CachedElementInfo(e, f => f.Name);
        }


        /// <summary>
        /// The chained constructor's getter is replaced at once; only the supplied name function
        /// decides the lookup.
        /// </summary>
        public DotvvmElementInfo(ElementNode e, Func<ElementNode, string> eqTagName) : this(e)
        {
            ElementInfoGetter = CachedElementInfo(e, eqTagName);
        }

        public DotvvmElementInfo(ElementNode e, string eqTagName) : this(e)
        {
            // Resolves as the given tag name, whatever the node is actually called.
            ElementInfoGetter = CachedElementInfo(e, _ => eqTagName);
        }

        public DotvvmElementInfo(IHtmlElementInfo info)
        {
            ElementInfoGetter = () => info;
        }

        /// <summary>
        /// Each returned getter keeps its own one-entry cache in the captured locals: two calls
        /// while the name stays "div" look the schema up once, and a change to "span" triggers a
        /// new lookup. A null result is cached as well.
        /// </summary>
        public static Func<IHtmlElementInfo> CachedElementInfo(ElementNode element, Func<ElementNode, string> elementName)
        {
            string? lastName = null;
            IHtmlElementInfo? lastElementInfo = null;
            return () =>
            {
                var name = elementName(element);
                if (name == lastName) return lastElementInfo;
                return lastElementInfo = ElementInfo(element, lastName = name);
            };
        }

        public static IHtmlElementInfo ElementInfo(ElementNode element, string elementName)
        {
            // The parent's info is asked first so that child definitions specific to the parent
            // win; a null there falls through to the schema lookup.
            var result = element.Parent.GetElementInfo()?.GetChild(elementName);
            if (result != null) return result;

            // Wrapper infos are skipped so the schema is taken from an info that is not a
            // DotvvmElementInfo.
            var xhtmlSchema = element.Ancestors()
                                     .Select(p => p.GetElementInfo())
                                     .FirstOrDefault(p => p != null && !(p is DotvvmElementInfo))
                                     ?.SchemaItem;
            if (xhtmlSchema == null)
                xhtmlSchema = WebEditor.GetCachedExport<IHtmlSchemaManager>().GetSchema("http://schemas.microsoft.com/intellisense/html");

            // An unknown tag name falls back to the template element's info.
            if (xhtmlSchema != null)
                result = xhtmlSchema.GetElementInfo(elementName) ?? xhtmlSchema.GetElementInfo("template");

            return result;
        }

        protected IHtmlElementInfo? ElementInfo()
        {
            return ElementInfoGetter();
        }

        /// <summary>
        /// Built on each access from the override values only; the underlying info's description is
        /// not used.
        /// </summary>
        public IHtmlItemDescription Description => new HtmlItemDescription(DescriptionOverride, LinkOverride);
        public string? Name => ElementInfo()?.Name;
        public IHtmlSchema? SchemaItem => ElementInfo()?.SchemaItem;

        public bool TransparentContentModel => ElementInfo()?.TransparentContentModel == true;
        public IHtmlAttributeInfo? GetAttribute(string attributeName)
        {
            return this.Attributes?.FirstOrDefault(a => a.Name == attributeName) ??
                   ElementInfo()?.GetAttribute(attributeName);
        }

        public IHtmlAttributeInfo? GetAttribute(string prefix, string attributeName)
        {
            var dothtmlAttribute = this.Attributes?.FirstOrDefault(a => a.Prefix == prefix && a.Name == attributeName);
            if (dothtmlAttribute != null) return dothtmlAttribute;
            // Prefix "html" counts as unprefixed once no local attribute matches both prefix and
            // name.
            return prefix == "html" ? GetAttribute(attributeName) : ElementInfo()?.GetAttribute(prefix, attributeName);
        }

        public IHtmlElementInfo? GetChild(string childName)
        {
            return SuppressContent ? null : ElementInfo()?.GetChild(childName);
        }

        public System.Collections.Generic.ICollection<IHtmlAttributeInfo>? GetAttributes()
        {
            return ElementInfo()?.GetAttributes();
        }

        public System.Collections.Generic.ICollection<IHtmlElementInfo> GetChildren()
        {
            // With SuppressContent set, an empty array is returned without consulting the schema.
            return !SuppressContent
                ? ElementInfo()?.GetChildren()
                : new IHtmlElementInfo[] { };
        }

        public string? GetPropertyValue(ElementInfoProperty propertyType)
        {
            return ElementInfo()?.GetPropertyValue(propertyType);
        }

        public bool IsContainer()
        {
            // Without underlying info the element counts as a container unless content is
            // suppressed.
            return !SuppressContent && (ElementInfo()?.IsContainer() ?? true);
        }

        public bool IsPropertyValueEqual(ElementInfoProperty eipv, string value, bool ignoreCase)
        {
            // Asking whether IsVoid equals "true", in any casing, always answers true regardless
            // of the schema.
            if (eipv == ElementInfoProperty.IsVoid && value.Equals("true", StringComparison.OrdinalIgnoreCase))
                return true;
            return ElementInfo()?.IsPropertyValueEqual(eipv, value, ignoreCase) ?? false;
        }

        public IEnumerable<IHtmlElementInfo> GetChildren(Func<IHtmlElementInfo, bool> filter)
        {
            return GetChildren().Where(filter);
        }

        public IEnumerable<IHtmlAttributeInfo> GetAttributes(Func<IHtmlAttributeInfo, bool> filter)
        {
            return GetAttributes().Where(filter);
        }
    }
}
