/*
 * Two HTML-editor completion filters for attribute values in dothtml files.
 * AttributeValueCompletion gets the editor context at the caret from the DotVVM context provider,
 * waits for htmlCompletionLogic to return attribute values, and turns them into completion items
 * with glyphs. When the caret is not on an HTML attribute, it first clears the entries the HTML
 * editor produced. ClassNameAttributeValueCompletion works on its own: for attributes whose name
 * ends in CssClass, it appends the entries of the HTML editor's class-attribute providers, which
 * it gets through HtmlEditorReflectionHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using System.Linq;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    [Export(typeof(IHtmlCompletionListFilter))]
    [ContentType("dothtml")]
    [HtmlCompletionFilter("Values")]
    public class AttributeValueCompletion : IHtmlCompletionListFilter
    {
        private IDothtmlCompletionContextProvider dotvvmContextProvider;
        private IDotvvmGlyphManager dotvvmGlyphManager;
        private readonly IGlyphService glyphService;
        private IHtmlCompletionLogic htmlCompletionLogic;
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public AttributeValueCompletion(
            IDothtmlCompletionContextProvider dotvvmContextProvider, 
            IHtmlCompletionLogic htmlCompletionLogic, 
            IThreadingService threadingService,
            IDotvvmGlyphManager dotvvmGlyphManager,
            IGlyphService glyphService
        )
        {
            this.dotvvmContextProvider = dotvvmContextProvider;
            this.htmlCompletionLogic = htmlCompletionLogic;
            this.threadingService = threadingService;
            this.dotvvmGlyphManager = dotvvmGlyphManager;
            this.glyphService = glyphService;
        }

        public void FilterCompletionList(IList<Microsoft.WebTools.Languages.Html.Editor.Completion.HtmlCompletion> completions, HtmlCompletionContext context)
        {
            // The filter interface is synchronous, so the asynchronous work runs to completion
            // here and the list is final when this method returns.
            threadingService.RunBlocking(async () =>
            {
                await FilterCompletionListAsync(completions, context);
            });
        }

        private async Task FilterCompletionListAsync(IList<Microsoft.WebTools.Languages.Html.Editor.Completion.HtmlCompletion> completions, HtmlCompletionContext context)
        {
            var dothtmlContext = await dotvvmContextProvider.GetContextAsync(context.Session?.TextView);
            // When the context is not usable, the HTML editor's own list is left untouched.
            if (!dothtmlContext.IsEverythingOk) return;

            // Off an HTML attribute only the DotVVM values remain; on one, the DotVVM values are
            // appended after the built-in ones.
            if (!await htmlCompletionLogic.IsCarretOnHtmlAttributeAsync(dothtmlContext))
            {
                completions.Clear();
            }

            var content = await CreateCompletionItemsAsync(context.Session, context, dothtmlContext);
            if (content.Any())
            {
                completions.AddRange(content);
            }
        }

        private async Task<IList<Microsoft.WebTools.Languages.Html.Editor.Completion.HtmlCompletion>> CreateCompletionItemsAsync(ICompletionSession session, HtmlCompletionContext htmlContext, DothtmlEditorContext dothtmlContext)
        {
            // Fallback icon for items whose symbol gets no glyph from the DotVVM glyph manager,
            // e.g. a non-field symbol or a type without a glyph folder.
            var glyph = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupEnum, StandardGlyphItem.GlyphItemPublic);

            // Allowed child tag names are passed as a delegate, so they are computed only if
            // GetAttributeValuesAsync invokes it.
            var completions = await htmlCompletionLogic.GetAttributeValuesAsync(
                dothtmlContext, () => GetAllowedTagNames(htmlContext));

            var results = new List<Microsoft.WebTools.Languages.Html.Editor.Completion.HtmlCompletion>();

            // add completions to the editor
            foreach (var info in completions)
            {
                // Text serves as both the display text and the insertion text; a missing
                // description becomes an empty string.
                results.Add(
                    new SimpleHtmlCompletion(
                        info.Text,
                        info.GetDescription() ?? "",
                        info.Text,
                        dotvvmGlyphManager.GetGlyph(info.Symbol) ?? glyph,
                        session,
                        0,
                        false));
            }

            return results;
        }

        private static IEnumerable<string> GetAllowedTagNames(HtmlCompletionContext htmlContext)
        {
            // Uses the parent element's info when HtmlTreeHandler has it; otherwise builds info
            // from the current element with "div".
            var parentInfo = HtmlTreeHandler.GetInfo(htmlContext.Element.Parent) ??
                             DotvvmElementInfo.ElementInfo(htmlContext.Element, "div");

            // A null info or a null children collection yields an empty list rather than null.
            return parentInfo?.GetChildren()?.Select(c => c.Name).ToList()
                   ?? new List<string>();
        }
    }

    [Export(typeof(IHtmlCompletionListFilter))]
    [ContentType("dothtml")]
    [HtmlCompletionFilter("Values")]
    public class ClassNameAttributeValueCompletion : IHtmlCompletionListFilter
    {
        public void FilterCompletionList(IList<Microsoft.WebTools.Languages.Html.Editor.Completion.HtmlCompletion> completions, HtmlCompletionContext context)
        {
            // Case-insensitive suffix test, so "CssClass" and e.g. "ButtonCssClass" both qualify;
            // for other attributes the list is left unchanged.
            if (context.Attribute.Name.EndsWith("CssClass", StringComparison.OrdinalIgnoreCase))
            {
                // The object cast forces a reference comparison so this instance is excluded, and
                // any AttributeValueCompletion is excluded by exact type; the entries the
                // remaining providers give for the same context are flattened into one list.
                var classCompletions = HtmlEditorReflectionHelper.GetClassAttributeCompletionProviders(context.Document.CompletionEngine)
                    .Where(provider => (object)provider != this && provider.GetType() != typeof(AttributeValueCompletion))
                    .SelectMany(provider => provider.GetEntries(context))
                    .ToList();
                // Appended after whatever the list already holds; nothing is removed or
                // deduplicated.
                completions.AddRange(classCompletions);
            }
        }
    }
}
