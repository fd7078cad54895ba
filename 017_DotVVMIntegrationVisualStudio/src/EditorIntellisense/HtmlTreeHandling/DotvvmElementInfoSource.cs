/*
 * Builds HTML-editor element info for DotVVM tags so the editor can offer completion, descriptions
 * and documentation links for controls. TryCreateElementInfo first finds the markup control
 * registration that matches the tag's prefix and name, and returns null when none does. For
 * controls in the framework's own namespace it picks a factory that records which HTML tag the
 * control renders as. It then blocks on TryAddMoreInfoAsync, which resolves the control through
 * the completion context and adds a description, a link, content suppression and one attribute per
 * control property. If there is no context provider, or the context or control cannot be resolved,
 * the basic info, which may be null, is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using Microsoft.WebTools.Languages.Html.Editor.Attributes;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Framework.Compilation.Directives;
using System.ComponentModel.Design;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Compilation.Javascript.Ast;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Framework.Compilation.ControlTree.Basic;
using DotVVM.Framework.Compilation.Binding;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Framework.Compilation.ControlTree;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class DotvvmElementInfoSource : IElementInfoSource
    {
        /// <summary>
        /// Keys have the form "dot:" plus the element name and are compared case-sensitively, so
        /// `&lt;dot:TextBox&gt;` finds the "input" entry. Repeater and HtmlLiteral read
        /// WrapperTagName from the element, falling back to "table". SuppressContent marks controls
        /// whose inner content is not treated as markup.
        /// </summary>
        protected Dictionary<string, Func<ElementNode, IHtmlElementInfo>> dotvvmControls = new Dictionary<string, Func<ElementNode, IHtmlElementInfo>>
        {
            ["dot:Repeater"] = e => new DotvvmElementInfo(e, el => el.GetAttribute("WrapperTagName")?.Value ?? "table"),
            ["dot:CheckBox"] = e => DotvvmElementInfo.ElementInfo(e, "input"),
            ["dot:ComboBox"] = e => new DotvvmElementInfo(e, "options") { SuppressContent = true },
            ["dot:FileUpload"] = e => new DotvvmElementInfo(e, "div") { SuppressContent = true },
            ["dot:DataPager"] = e => new DotvvmElementInfo(e, "div"),
            ["dot:GridView"] = e => new DotvvmElementInfo(e, "table"),
            ["dot:EmptyData"] = e => new DotvvmElementInfo(e, "div"),
            ["dot:HtmlLiteral"] = e => new DotvvmElementInfo(e, el => el.GetAttribute("WrapperTagName")?.Value ?? "table") { SuppressContent = true },
            ["dot:LinkButton"] = e => new DotvvmElementInfo(e, "a"),
            ["dot:ListBox"] = e => new DotvvmElementInfo(e, "options") { SuppressContent = true },
            ["dot:RadioButton"] = e => new DotvvmElementInfo(e, "input") { SuppressContent = true },
            ["dot:RouteLink"] = e => new DotvvmElementInfo(e, "a"),
            ["dot:TextBox"] = e => new DotvvmElementInfo(e, "input"),
            ["dot:ValidationSummary"] = e => new DotvvmElementInfo(e, "ul") { SuppressContent = true }
        };

        /// <summary>
        /// The comparer ignores case, so "Combobox" still matches a type named ComboBox. Only
        /// built-in controls whose names are in this set get a documentation link.
        /// </summary>
        private HashSet<string> documentedControls = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) {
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
            "ValidationSummary"
        };

        /// <summary>
        /// Called on every TryCreateElementInfo, so each element lookup reads whatever
        /// configuration the delegate returns at that moment.
        /// </summary>
        private Func<DotvvmConfiguration> configurationProvider;
        private readonly DothtmlCompletionContextProvider contextProvider;
        private readonly IThreadingService threadingService;

        /// <summary>
        /// Used only to reach the text buffer that the completion context is looked up for.
        /// </summary>
        private HtmlEditorTree tree;
        public DotvvmElementInfoSource(Func<DotvvmConfiguration> configurationProvider, HtmlEditorTree tree, DothtmlCompletionContextProvider contextProvider, IThreadingService threadingService)
        {
            this.configurationProvider = configurationProvider;
            this.tree = tree;
            this.contextProvider = contextProvider;
            this.threadingService = threadingService;
        }

        public IHtmlElementInfo TryCreateElementInfo(ElementNode element, out bool handleChildren)
        {
            // Always true on every path, including when null is returned.
            handleChildren = true;
            var prefix = element.Prefix;
            var name = element.Name;
            // If more than one registration accepts the prefix and name, the first one in the
            // configured list wins.
            var controlConfiguration = configurationProvider().Markup.Controls.FirstOrDefault(m => m.IsMatch(prefix, name));
            if (controlConfiguration == null)
            {
                return null;
            }
            string tagPrefix = null;
            // Factory keys always use "dot", whatever prefix the element was actually written
            // with; controls from other namespaces get no factory, so their info starts out null.
            if (controlConfiguration.Namespace == "DotVVM.Framework.Controls")
                tagPrefix = "dot";
            Func<ElementNode, IHtmlElementInfo> htmlCreator = null;
            if(tagPrefix != null)
                dotvvmControls.TryGetValue(tagPrefix + ":" + name, out htmlCreator);

            // The interface is synchronous, so this waits for the async enrichment to finish; with
            // no factory, null is passed in and the enrichment may create the info from scratch.
            return threadingService.RunBlocking(async () => await TryAddMoreInfoAsync(htmlCreator?.Invoke(element), element));

        }

        public async Task<IHtmlElementInfo> TryAddMoreInfoAsync(IHtmlElementInfo info, ElementNode node)
        {
            // The provider passes a null context provider when it fell back to the default
            // configuration; enrichment is then skipped.
            if (contextProvider == null)
                return info;

            // Tries the tree's own buffer first, then the buffer behind its current snapshot; if
            // both are missing it throws rather than returning partial info.
            ITextBuffer buffer = tree.TextBuffer ?? tree?.TextSnapshot?.TextBuffer ?? throw new Exception("Could not get TextBuffer from HTML Tree. Visual Studio HTML Editor probably changed API.");
            var context = await contextProvider.GetContextAsync(buffer);
            if (!context.IsEverythingOk)
                return info;

            var controlDescriptor = context.ControlResolver?.ResolveControl(node.Prefix, node.Name, out var _);
            if (controlDescriptor == null)
                return info;

            // Only design-time descriptors carry the symbol that the description below reads its
            // summary comment from.
            if (!(controlDescriptor.Type is DesignTimeTypeDescriptor type))
                return info;

            // Reuses the info if it already is a DotvvmElementInfo, wraps a different kind of
            // info, or builds a new one from the node when the factory produced none.
            var dinfo = info.As<DotvvmElementInfo>() ?? (info == null ? new DotvvmElementInfo(node) : new DotvvmElementInfo(info));

            // Content is suppressed only when the control allows no content and has no default
            // content property to receive it.
            if (!controlDescriptor.IsContentAllowed && controlDescriptor.DefaultContentProperty == null)
                dinfo.SuppressContent = true;

            // Lazy, so the type's summary comment is looked up only when the description is
            // actually requested.
            dinfo.DescriptionOverride = new Lazy<string>(() => type.FullName + "\n" + type.Symbol.GetSummaryComment());

            // An existing link is never overwritten. Example: a built-in TextBox gets
            // ".../docs/controls/builtin/TextBox".
            if (type.Namespace == "DotVVM.Framework.Controls" && documentedControls.Contains(type.Name) && dinfo.LinkOverride == null)
            {
                dinfo.LinkOverride = "https://www.dotvvm.com/docs/controls/builtin/" + type.Name;
            }
            // Any control in the Bootstrap namespace gets a link; no name list is checked here.
            if (type.Namespace == "DotVVM.Framework.Controls.Bootstrap" && dinfo.LinkOverride == null)
            {
                dinfo.LinkOverride = "https://www.dotvvm.com/docs/controls/bootstrap/" + type.Name;
            }

            // Attributes are appended, so any entries already on a reused info object stay in
            // front of the new ones.
            if (dinfo.Attributes == null)
                dinfo.Attributes = new List<IHtmlAttributeInfo>();
            // One attribute entry per property the descriptor lists, each passed through the
            // resolver's EnsureDesignTime first.
            var attributes = from p in controlDescriptor.AllProperties
                             select new DotvvmAttributeInfo(dinfo, context.ControlResolver.EnsureDesignTime(p));
            dinfo.Attributes.AddRange(attributes);

            return dinfo;
        }
    }
}
