/*
 * Replaces the editor's HTML attribute-name completions in dothtml files with DotVVM attribute
 * names from IHtmlCompletionLogic. It appends the original HTML items only when that logic allows
 * HTML attributes, renaming any item whose name clashes with a DotVVM item. The editor calls a
 * synchronous filter, which blocks on the async work. If the DotVVM context is not fully
 * available, the editor's list is left untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def.Helpers;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Shared.Editor.Completion;
using Microsoft.WebTools.Languages.Shared.Editor.Completion.Helpers;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    [Export(typeof(IHtmlCompletionListFilter))]
    [ContentType("dothtml")]
    [HtmlCompletionFilter("Attributes")]
    public class AttributeCompletion : IHtmlCompletionListFilter
    {
        /// <summary>
        /// Imported as the concrete class rather than an interface, which the provider's plain
        /// Export allows.
        /// </summary>
        readonly DothtmlCompletionContextProvider dotvvmContextProvider;
        readonly IHtmlCompletionLogic htmlCompletionLogic;
        private readonly IGlyphService glyphService;
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public AttributeCompletion(DothtmlCompletionContextProvider dotvvmContextProvider, IHtmlCompletionLogic htmlCompletionLogic, 
            IGlyphService glyphService, IThreadingService threadingService)
        {
            this.dotvvmContextProvider = dotvvmContextProvider;
            this.htmlCompletionLogic = htmlCompletionLogic;
            this.glyphService = glyphService;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// The editor interface is synchronous, so the async filter is run to completion on the
        /// threading service before returning.
        /// </summary>
        public void FilterCompletionList(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            threadingService.RunBlocking(async () => { await FilterCompletionListAsync(completions, context); });
        }

        public async Task FilterCompletionListAsync(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            // The out parameter of CreateCompletionItems always overwrites this, and the early
            // return never reads it.
            bool allowHtmlAttributes = false;
            var dothtmlContext = await dotvvmContextProvider.GetContextAsync(context.Session);
            // Returning before Clear keeps the editor's HTML list when the context is incomplete.
            if (!dothtmlContext.IsEverythingOk)
            {
                return;
            }

            // Items are a lazy Select. They are enumerated only in the loop below, after the list
            // is cleared, but allowHtmlAttributes is already set because GetAttributeNames runs
            // eagerly here.
            var items = CreateCompletionItems(context, dothtmlContext, out allowHtmlAttributes);
            // Snapshot taken because the same list is cleared and refilled, first with DotVVM
            // items and then possibly with these originals.
            var originalCompletions = completions.ToArray();
            completions.Clear();

            // Case-insensitive, so a DotVVM "Class" also counts as a clash with HTML "class".
            HashSet<string> dotvvmCompletionNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in items)
            {
                completions.Add(item);
                dotvvmCompletionNames.Add(item.DisplayText);
            }

            if (allowHtmlAttributes)
            {
                foreach (var item in originalCompletions)
                {
                    // A clashing name is renamed so both items stay distinct. For example, "class"
                    // shows as "class (html)" and inserts "html:class". The caret offset counts
                    // back from the end of the insertion, so the prefix leaves it as it is.
                    if (dotvvmCompletionNames.Contains(item.DisplayText))
                    {
                        item.DisplayText += " (html)";
                        item.InsertionText = "html:" + item.InsertionText;
                    }
                    completions.Add(item);
                }
            }
        }

        private IEnumerable<HtmlCompletion> CreateCompletionItems(HtmlCompletionContext htmlContext, DothtmlCompletionContext dothtmlContext, out bool allowHtmlAttributes)
        {
            var completions = htmlCompletionLogic.GetAttributeNames(dothtmlContext, out allowHtmlAttributes, false);

            return completions.Select(r => CreateSimpleHtmlCompletion(dothtmlContext, r));
        }

        private SimpleHtmlCompletion CreateSimpleHtmlCompletion(DothtmlCompletionContext dothtmlContext, HtmlCompletionLogic.CompletionInfo completionInfo)
        {
            // With value marks, "Visible" inserts as Visible="". An offset of 2 back from the end
            // places the caret between the quotes. Without marks, the name is inserted bare with
            // offset 0.
            var caretPosOffset = completionInfo.AppendValueMarks ? 2 : 0;

            var txt = completionInfo.AppendValueMarks ? "=\"\"" : "";

            // Every DotVVM item's sorting priority is the logic's priority plus 5.
            var completition = new SimpleHtmlCompletion(completionInfo.Text, completionInfo.GetDescription(), completionInfo.Text + txt,
                GetCompletionGlyph(completionInfo),
                dothtmlContext.CompletionSession,
                caretPosOffset,
                completionInfo.AppendValueMarks)
            {
                SortingPriority = completionInfo.Priority + 5
            };
            return completition;
        }

        /// <summary>
        /// The group is Event when the descriptor's property type is a delegate, and Property
        /// otherwise, including when there is no descriptor. The item is Friend when priority
        /// exceeds 100. Otherwise it is Shortcut for dotted names like "A.B" and Public for the
        /// rest. For example, priority 150 with "A.B" gives Friend.
        /// </summary>
        private System.Windows.Media.ImageSource GetCompletionGlyph(HtmlCompletionLogic.CompletionInfo completion)
        {
            return glyphService.GetGlyph(
                (completion.PropertyDescriptor?.PropertyType?.IsAssignableTo(typeof(Delegate)) == true)
                    ? StandardGlyphGroup.GlyphGroupEvent
                    : StandardGlyphGroup.GlyphGroupProperty,
                (completion.Priority > 100)
                    ? StandardGlyphItem.GlyphItemFriend
                    : ((completion.Text.Contains("."))
                        ? StandardGlyphItem.GlyphItemShortcut
                        : StandardGlyphItem.GlyphItemPublic));
        }
    }
}
