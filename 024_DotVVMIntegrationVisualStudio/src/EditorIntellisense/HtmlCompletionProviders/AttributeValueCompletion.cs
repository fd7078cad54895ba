/*
 * Supplies attribute-value suggestions in dothtml documents from the completion logic. The
 * editor's default values are kept only when the caret is on a plain HTML attribute, and are
 * cleared otherwise, before the computed values are appended. The logic receives the allowed child
 * tag names as a delegate, so they are computed only if it asks for them. Each value's icon comes
 * from the glyph manager for its symbol, with a public enum icon as the fallback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion.HtmlCompletion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.IOTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.MarkupParser;
using Microsoft.Html.Editor.Completion;
using Microsoft.Html.Editor.Completion.Def;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    [ContentType("dothtml")]
    [HtmlCompletionFilter("Values")]
    [Export(typeof(IHtmlCompletionListFilter))]
    public class AttributeValueCompletion : IHtmlCompletionListFilter
    {
        private IDothtmlCompletionContextProvider dotvvmContextProvider;
        private IDotvvmGlyphManager dotvvmGlyphManager;
        private IHtmlCompletionLogic htmlCompletionLogic;

        [ImportingConstructor]
        public AttributeValueCompletion(IDothtmlCompletionContextProvider dotvvmContextProvider,
            IHtmlCompletionLogic htmlCompletionLogic, IDotvvmGlyphManager dotvvmGlyphManager)
        {
            this.dotvvmContextProvider = dotvvmContextProvider;
            this.htmlCompletionLogic = htmlCompletionLogic;
            this.dotvvmGlyphManager = dotvvmGlyphManager;
        }

        public void FilterCompletionList(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            var dothtmlContext = dotvvmContextProvider.GetContext(context.Session);
            if (!dothtmlContext.IsEverythingOk) return;
            // On a real HTML attribute the editor's suggestions stay valid and the computed ones
            // are added beside them.
            var isActualHtml = htmlCompletionLogic.IsCarretOnHtmlAttribute(dothtmlContext);
            if (!isActualHtml)
            {
                completions.Clear();
            }
            

            var items = CreateCompletionItems(context, dothtmlContext);
            // The items are already a materialized list, so Any does not repeat the logic call.
            if(items.Any())
                completions.AddRange(items);
        }

        /// <summary>
        /// Creates the list of completion items.
        /// </summary>
        private IList<HtmlCompletion> CreateCompletionItems(HtmlCompletionContext htmlContext,
            DothtmlCompletionContext dothtmlContext)
        {

            // The fallback icon is used whenever the glyph manager returns null for a value's
            // symbol.
            var defaultIcon = dothtmlContext.GlyphService.GetGlyph(StandardGlyphGroup.GlyphGroupEnum, StandardGlyphItem.GlyphItemPublic);
            // The inserted text equals the shown text, uses offset 0 and never adds value marks. A
            // missing description becomes an empty string.
            return htmlCompletionLogic.GetAttributeValues(dothtmlContext, () => GetAllowedTagNames(htmlContext)).Select(x => new SimpleHtmlCompletion(x.Text, (x.GetDescription() ?? ""), x.Text, dotvvmGlyphManager.GetGlyph(x.Symbol) ?? defaultIcon, dothtmlContext.CompletionSession, 0, false)).ToList<HtmlCompletion>();
        }

        private static IEnumerable<String> GetAllowedTagNames(HtmlCompletionContext htmlContext)
        {
            // Uses the parent element's info from the tree handler, or treats the element as a div
            // when there is none. A null at any step yields an empty list.
            return (HtmlTreeHandler.GetInfo(htmlContext.Element.Parent) ?? DotvvmElementInfo.ElementInfo(htmlContext.Element, "div"))?.GetChildren()?.Select(c => c.Name)?.ToList() ?? new List<string>();
        }
    }
}
