/*
 * Supplies HTML editor element info for tags that match a control registered in the DotVVM markup
 * configuration. TryCreateElementInfo finds the matching registration and, for framework controls,
 * picks a preset factory by tag name. It then blocks on TryAddMoreInfoAsync. That method uses the
 * completion context to resolve the control's design-time metadata and adds a description, a docs
 * link, content suppression and one attribute per control property. When there is no context
 * provider, or the context or metadata cannot be obtained, the preset info is returned unchanged,
 * and it may be null.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Utils;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Html.Tree;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Shared.Editor.Host;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class DotvvmElementInfoSource: IElementInfoSource
    {

        /// <summary>
        /// Keys are "dot:" plus the tag name exactly as typed, and the lookup is case-sensitive, so
        /// "dot:Checkbox" finds no entry here. Each factory gets the element, so Repeater and
        /// HtmlLiteral can read WrapperTagName and fall back to "div" or "table" when it is absent.
        /// </summary>
        protected Dictionary<string, Func<ElementNode, IHtmlElementInfo>> dotvvmControls = new Dictionary<string, Func<ElementNode, IHtmlElementInfo>>
            {
                {"dot:Repeater", e => new DotvvmElementInfo(e, el => el.GetAttribute("WrapperTagName")?.Value ?? "div") },
                {"dot:CheckBox", e => DotvvmElementInfo.ElementInfo(e, "input") },
                {"dot:ComboBox", e => new DotvvmElementInfo(e, "options") {SuppressContent = true} },
                {"dot:FileUpload", e => new DotvvmElementInfo(e, "div") {SuppressContent = true} },
                {"dot:DataPager", e => new DotvvmElementInfo(e, "div") },
                {"dot:GridView", e => new DotvvmElementInfo(e, "table")},
                {"dot:EmptyData", e => new DotvvmElementInfo(e, "div")},
                {"dot:HtmlLiteral", e => new DotvvmElementInfo(e, el => el.GetAttribute("WrapperTagName")?.Value ?? "table") {SuppressContent = true} },
                {"dot:LinkButton", e => new DotvvmElementInfo(e, "a") },
                {"dot:ListBox", e => new DotvvmElementInfo(e, "options"){SuppressContent = true} },
                {"dot:RadioButton", e => new DotvvmElementInfo(e, "input") {SuppressContent = true} },
                {"dot:RouteLink", e => new DotvvmElementInfo(e, "a") },
                {"dot:TextBox", e => new DotvvmElementInfo(e, "input") },
                {"dot:ValidationSummary", e => new DotvvmElementInfo(e, "ul") {SuppressContent = true} },
            };

        /// <summary>
        /// Invoked on every TryCreateElementInfo call, so each lookup sees whatever configuration
        /// the delegate returns at that moment.
        /// </summary>
        private Func<DotvvmConfiguration> configurationProvider;
        /// <summary>
        /// May be null, in which case TryAddMoreInfoAsync returns the preset info without any
        /// enrichment.
        /// </summary>
        private readonly DothtmlCompletionContextProvider contextProvider;
        private readonly IThreadingService threadingService;
        private HtmlEditorTree tree;
        /// <summary>
        /// Compared case-insensitively, so "Combobox" still matches a type named ComboBox; only
        /// built-in controls listed here get a docs link.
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
            "ValidationSummary",
        };

        public DotvvmElementInfoSource(
            Func<DotvvmConfiguration> configurationProvider,
            HtmlEditorTree tree,
            DothtmlCompletionContextProvider contextProvider,
            IThreadingService threadingService
        )
        {
            this.configurationProvider = configurationProvider;
            this.tree = tree;
            this.contextProvider = contextProvider;
            this.threadingService = threadingService;
        }
        public IHtmlElementInfo TryCreateElementInfo(ElementNode element, out bool handleChildren)
        {
            // Set to true before any early return, so it is true even when null is returned.
            handleChildren = true;

            var tagPrefix = element.Prefix;
            var tagName = element.Name;

            // The first registration matching both prefix and name wins; a null result means the
            // tag is not a known control and the editor gets no info from this source.
            var control = configurationProvider().Markup.Controls.FirstOrDefault(m => m.IsMatch(tagPrefix, tagName));
            if (control == null) return null;

            string dotvvmControlsKeyPrefix = null;
            // Preset keys always use "dot", whatever prefix the registration has, so a framework
            // control registered under another prefix still maps "TextBox" to the "dot:TextBox"
            // preset.
            if (control.Namespace == "DotVVM.Framework.Controls")
            {
                dotvvmControlsKeyPrefix = "dot";
            }

            Func<ElementNode, IHtmlElementInfo> dotvvmControl = null;
            if (dotvvmControlsKeyPrefix != null)
            {
                // An unknown name leaves dotvvmControl null, so null is passed on as the preset
                // info.
                dotvvmControls.TryGetValue(dotvvmControlsKeyPrefix + ":" + tagName, out dotvvmControl);
            }

            // Blocks the calling thread until enrichment finishes; the result can be null when
            // there is no preset and enrichment stops early.
            return threadingService.RunBlocking(async () => await TryAddMoreInfoAsync(dotvvmControl?.Invoke(element), element));
        }

        public async Task<IHtmlElementInfo> TryAddMoreInfoAsync(IHtmlElementInfo info, ElementNode node)
        {
            if (contextProvider == null)
                return info;

            // Prefers the tree's own buffer and falls back to the buffer of its current snapshot.
            var subjectBuffer = tree.TextBuffer ?? tree?.TextSnapshot?.TextBuffer;
            if (subjectBuffer == null)
                throw new Exception("Could not get TextBuffer from HTML Tree. Visual Studio HTML Editor probably changed API.");

            var context = await contextProvider.GetContextAsync(subjectBuffer);
            // An incomplete context yields the preset unchanged rather than partial metadata.
            if (!context.IsEverythingOk)
                return info;
            // The out value is discarded; an unresolvable control falls back to the preset.
            var controlMetadata = context.ControlResolver?.ResolveControl(node.Prefix, node.Name, out _);
            if (controlMetadata == null)
                return info;

            // Only a design-time descriptor exposes the Symbol used for the summary comment below;
            // other descriptor kinds keep the preset.
            var type = controlMetadata.Type as DesignTimeTypeDescriptor;
            if (type == null)
                return info;

            // An existing DotvvmElementInfo is reused and edited in place, other info is wrapped
            // in a new one, and with no preset the info is built from the node alone.
            var dinfo = info.As<DotvvmElementInfo>() ?? (info == null ? new DotvvmElementInfo(node) : new DotvvmElementInfo(info));

            // Suppression is only ever switched on here, so a preset with SuppressContent = true
            // stays suppressed even when metadata allows content.
            if (!controlMetadata.IsContentAllowed && controlMetadata.DefaultContentProperty == null)
            {
                dinfo.SuppressContent = true;
            }

            // Lazy, so the symbol's summary comment is looked up only when the description is
            // first shown. Example result: the full type name, a newline, then the summary text.
            dinfo.DescriptionOverride = new Lazy<string>(() =>
            {
                return $"{type.FullName}\n" + type.Symbol.GetSummaryComment();
            });

            // A link already set is never replaced. Built-in controls need a listed name, for
            // example "Repeater" gives ".../builtin/Repeater".
            if (type.Namespace == "DotVVM.Framework.Controls" && documentedControls.Contains(type.Name) && dinfo.LinkOverride == null)
            {
                dinfo.LinkOverride = "https://www.dotvvm.com/docs/controls/builtin/" + type.Name;
            }

            // Bootstrap controls get a link for any type name, with no list check.
            if (type.Namespace == "DotVVM.Framework.Controls.Bootstrap" && dinfo.LinkOverride == null)
            {
                dinfo.LinkOverride = "https://www.dotvvm.com/docs/controls/bootstrap/" + type.Name;
            }

            if (dinfo.Attributes == null)
                dinfo.Attributes = new List<IHtmlAttributeInfo>();

            // Deferred query: each property is converted with EnsureDesignTime and wrapped only
            // when AddRange enumerates it.
            var properties =
                from p in controlMetadata.AllProperties
                select new DotvvmAttributeInfo(
                    dinfo,
                    context.ControlResolver.EnsureDesignTime(p)
                );

            // Appended, so attributes already on a reused info remain alongside the ones from
            // metadata.
            dinfo.Attributes.AddRange(properties);

            return dinfo;
        }
    }
}
