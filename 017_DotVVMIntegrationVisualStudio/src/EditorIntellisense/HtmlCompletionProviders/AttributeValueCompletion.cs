/*
 * Filters attribute-value completions in dothtml files. After getting the DotVVM context, it keeps
 * the editor's HTML values only when the caret is on an HTML attribute, then appends DotVVM value
 * suggestions from IHtmlCompletionLogic. The synchronous editor callback blocks on the async work,
 * and an incomplete context leaves the list unchanged. Allowed child tag names are supplied lazily
 * from the surrounding HTML tree.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Shared.Editor.Completion.Helpers;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    [Export(typeof(IHtmlCompletionListFilter))]
    [ContentType("dothtml")]
    [HtmlCompletionFilter("Values")]
    public class AttributeValueCompletion : IHtmlCompletionListFilter
    {
        /// <summary>
        /// These three fields are assigned only in the constructor even though they are not
        /// readonly.
        /// </summary>
        IDothtmlCompletionContextProvider dotvvmContextProvider;
        IDotvvmGlyphManager dotvvmGlyphManager;
        IHtmlCompletionLogic htmlCompletionLogic;
        readonly IThreadingService threadingService;

        [ImportingConstructor]
        public AttributeValueCompletion(IDothtmlCompletionContextProvider dotvvmContextProvider, IHtmlCompletionLogic htmlCompletionLogic, 
            IThreadingService threadingService, IDotvvmGlyphManager dotvvmGlyphManager)
        {
            this.dotvvmContextProvider = dotvvmContextProvider;
            this.htmlCompletionLogic = htmlCompletionLogic;
            this.threadingService = threadingService;
            this.dotvvmGlyphManager = dotvvmGlyphManager;
        }

        public void FilterCompletionList(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            threadingService.RunBlocking(async () => { await FilterCompletionListAsync(completions, context); });
        }

        private async Task FilterCompletionListAsync(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            var dothtmlContext = await dotvvmContextProvider.GetContextAsync(context.Session);
            // Returning here leaves the editor's own value list as it was.
            if (!dothtmlContext.IsEverythingOk)
            {
                return;
            }
            // When the caret is not on an HTML attribute, the editor's HTML values are dropped. In
            // either case DotVVM values are added after whatever remains.
            if (!await htmlCompletionLogic.IsCarretOnHtmlAttributeAsync(dothtmlContext))
            {
                completions.Clear();
            }

            IList<HtmlCompletion> items = await CreateCompletionItemsAsync(context, dothtmlContext);
            // An empty result leaves the list as it stands, either cleared or still holding the
            // HTML values.
            if (items.Any())
            {
                completions.AddRange(items);
            }
        }

        private async Task<IList<HtmlCompletion>> CreateCompletionItemsAsync(HtmlCompletionContext htmlContext, DothtmlCompletionContext dothtmlContext)
        {
            // The enum glyph is the fallback for any value whose symbol gets no glyph from
            // dotvvmGlyphManager.
            var glyph = dothtmlContext.GlyphService.GetGlyph(Microsoft.VisualStudio.Language.Intellisense.StandardGlyphGroup.GlyphGroupEnum, Microsoft.VisualStudio.Language.Intellisense.StandardGlyphItem.GlyphItemPublic);
            // Tag names are passed as a delegate, so the HTML tree is walked only if the logic
            // asks for them.
            var values = await htmlCompletionLogic.GetAttributeValuesAsync(dothtmlContext, () => GetAllowedTagNames(htmlContext));

            List<HtmlCompletion> result = new List<HtmlCompletion>();
            foreach (var completion in values)
            {
                // Text is inserted exactly as displayed, with caret offset 0 and no value marks. A
                // null description becomes "".
                result.Add(new SimpleHtmlCompletion(completion.Text, completion.GetDescription() ?? "", completion.Text,
                    dotvvmGlyphManager.GetGlyph(completion.Symbol) ?? glyph, dothtmlContext.CompletionSession, 0, false));
            }
            return result;
        }
        
        /// <summary>
        /// Collects child names from the parent element's info. If none is found, it uses
        /// DotvvmElementInfo.ElementInfo for the current element with "div". A null anywhere in the
        /// chain gives an empty list.
        /// </summary>
        private static IEnumerable<string> GetAllowedTagNames(HtmlCompletionContext htmlContext)
        {
            var parentTag = HtmlTreeHandler.GetInfo(htmlContext.Element.Parent) ??
                            DotvvmElementInfo.ElementInfo(htmlContext.Element, "div");
            return parentTag?.GetChildren()?.Select(c => c.Name)?.ToList() ?? new List<string>();
        }
    }
}
