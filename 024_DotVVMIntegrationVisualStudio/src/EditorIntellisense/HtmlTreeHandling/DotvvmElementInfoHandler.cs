/*
 * Builds HTML editor element info for dothtml elements that match a configured control, so the
 * editor can treat a control like the tag it stands in for. A factory table first maps framework
 * controls to a base tag, sometimes suppressing content. TryAddMoreInfo then resolves the control
 * at design time and adds content suppression, a lazy description, a documentation link and one
 * attribute per control property. Configuration is read through the delegate on every call, and
 * the completion context is fetched from the tree's text buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Hosting;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.IOTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.MarkupParser;
using Microsoft.CodeAnalysis;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Editor.Schemas.Interfaces;
using Microsoft.Html.Editor.Tree;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class DotvvmElementInfoHandler : IElementInfoTagger
    {
        private Func<DotvvmConfiguration> configurationProvider;
        private readonly DothtmlCompletionContextProvider contextProvider;
        private HtmlEditorTree tree;

        /// <summary>
        /// Keys are "prefix:name", compared case-insensitively. The Repeater and HtmlLiteral
        /// entries take their tag from the element's WrapperTagName attribute and fall back to
        /// "table".
        /// </summary>
        protected Dictionary<string, Func<ElementNode, IHtmlElementInfo>> dotvvmControls = new Dictionary
            <string, Func<ElementNode, IHtmlElementInfo>>(StringComparer.OrdinalIgnoreCase)
        {
            ["dot:Repeater"] = (e) => new DotvvmElementInfo(e, el => el.GetAttribute("WrapperTagName")?.Value ?? "table"),
            ["dot:Checkbox"] = (e) => DotvvmElementInfo.ElementInfo(e, "input"),
            ["dot:Combobox"] = (e) => new DotvvmElementInfo(e, "options") { SuppressContent = true },
            ["dot:Fileupload"] = (e) => new DotvvmElementInfo(e, "div") { SuppressContent = true },
            ["dot:Datapager"] = (e) => new DotvvmElementInfo(e, "div"),
            ["dot:GridView"] = (e) => new DotvvmElementInfo(e, "table"),
            ["dot:EmptyData"] = (e) => new DotvvmElementInfo(e, "div"),
            ["dot:HtmlLiteral"] = (e) => new DotvvmElementInfo(e, el => el.GetAttribute("WrapperTagName")?.Value ?? "table") { SuppressContent = true },
            ["dot:LinkButton"] = (e) => new DotvvmElementInfo(e, "a"),
            ["dot:ListBox"] = (e) => new DotvvmElementInfo(e, "options") { SuppressContent = true },
            ["dot:RadioButton"] = (e) => new DotvvmElementInfo(e, "input") { SuppressContent = true },
            ["dot:RouteLink"] = (e) => new DotvvmElementInfo(e, "a"),
            ["dot:TextBox"] = (e) => new DotvvmElementInfo(e, "input"),
            ["dot:ValidationSummary"] = (e) => new DotvvmElementInfo(e, "ul") { SuppressContent = true },
        };

        /// <summary>
        /// Holds the framework control type names that receive a built-in documentation link,
        /// matched case-insensitively.
        /// </summary>
        private HashSet<string> documentedControls = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
        {
            "Button",
            "CheckBox",
            "Combobox",
            "content",
            "ContentPlaceHolder",
            "DataPager",
            "FileUpload",
            "GridView",
            "HtmlLiteral",
            "InlineScript",
            "LinkButton",
            "ListBox",
            "Literal",
            "RadioButton",
            "Repeater",
            "RouteLink",
            "SpaContentPlaceHolder",
            "TextBox",
            "UpdateProgress",
            "ValidationMessage",
            "ValidationSummary",
        }; 

        public DotvvmElementInfoHandler(
            Func<DotvvmConfiguration> configurationProvider, HtmlEditorTree tree,
            DothtmlCompletionContextProvider contextProvider)
        {
            this.configurationProvider = configurationProvider;
            this.tree = tree;
            this.contextProvider = contextProvider;
        }
        public IHtmlElementInfo TryCreateElementInfo(ElementNode element, out bool handleChildren)
        {
            // Children are always left for further handling, whatever the result.
            handleChildren = true;

            var prefix = element.Prefix;
            var name = element.Name;
            // When no configured control matches the prefix and name, the element gets no info at
            // all.
            var control = configurationProvider().Markup.Controls.FirstOrDefault(m => m.IsMatch(prefix, name));
            if (control == null) return null;
            string tagPrefix = null;
            // Only controls in the framework namespace can hit the factory table. Other controls
            // go straight to enrichment with a null info.
            if (control.Namespace == "DotVVM.Framework.Controls") tagPrefix = "dot";

            Func<ElementNode, IHtmlElementInfo> factory = null;
            IHtmlElementInfo info = null;
            // For example, a framework "TextBox" forms the key "dot:TextBox", whose factory yields
            // info based on "input".
            if (tagPrefix != null && dotvvmControls.TryGetValue(tagPrefix + ":" + name, out factory) && factory != null)
                info = factory(element);

            return TryAddMoreInfo(info, element);
        }

        public IHtmlElementInfo TryAddMoreInfo(IHtmlElementInfo info, ElementNode node)
        {
            // Each missing piece (provider, usable context, resolved control or design-time type)
            // returns the incoming info unchanged, which may be null.
            if (contextProvider == null) return info;
            var context = contextProvider.GetContext(tree.TextBuffer);
            if (!context.IsEverythingOk) return info;
            var controlDescriptor = context.ControlResolver?.ResolveControl(node.Prefix, node.Name, out _);
            if (controlDescriptor == null) return info;

            var type = controlDescriptor.Type as DesignTimeTypeDescriptor;
            if (type == null) return info;

            // An existing DotvvmElementInfo is reused. Any other info is wrapped, and a null one
            // is replaced by fresh info for the node.
            var dinfo = info.As<DotvvmElementInfo>() ?? (info == null ? new DotvvmElementInfo(node) : new DotvvmElementInfo(info));
            // Content is suppressed only when the control allows no content and has no default
            // content property.
            if (!controlDescriptor.IsContentAllowed && controlDescriptor.DefaultContentProperty == null)
                dinfo.SuppressContent = true;
            // Lazy, so the full type name and summary comment are looked up only when the
            // description is shown.
            dinfo.DescriptionOverride = new Lazy<string>(() => type.FullName + "\n" + type.Symbol.GetSummaryComment());

            // A link set earlier is kept. Otherwise the type name is appended to the builtin or
            // bootstrap documentation path, chosen by namespace.
            if (type.Namespace == "DotVVM.Framework.Controls" && documentedControls.Contains(type.Name) && dinfo.LinkOverride == null)
                dinfo.LinkOverride = $"https://www.dotvvm.com/docs/controls/builtin/{type.Name}";
            if (type.Namespace == "DotVVM.Framework.Controls.Bootstrap" && dinfo.LinkOverride == null)
                dinfo.LinkOverride = $"https://www.dotvvm.com/docs/controls/bootstrap/{type.Name}";

            // Every control property, resolved to its design-time form, is appended after any
            // attributes already present.
            if (dinfo.Attributes == null)
                dinfo.Attributes = new List<IHtmlAttributeInfo>();
            var attributes = from p in controlDescriptor.AllProperties
                             let resolved = context.ControlResolver.EnsureDesignTime(p)
                             select new DotvvmAttributeInfo(dinfo, resolved, null, null);
            dinfo.Attributes.AddRange(attributes);

            return dinfo;
        }
    }
}
