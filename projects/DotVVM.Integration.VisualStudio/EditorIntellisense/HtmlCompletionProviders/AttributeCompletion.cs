/*
 * Replaces the HTML editor's attribute completion list in dothtml files with DotVVM attribute
 * suggestions. The synchronous filter call blocks on an async version. That version builds an
 * editor context for the session's view, leaves the list alone if the context is not usable, and
 * otherwise swaps in items from the completion logic. When the logic allows plain HTML attributes,
 * the original items are added back after the DotVVM ones, with clashing names marked and
 * prefixed. Each item's insertion text, caret offset, sorting priority and glyph are derived from
 * its completion info.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    [HtmlCompletionFilter("Attributes")]
    [ContentType("dothtml")]
    [Export(typeof(IHtmlCompletionListFilter))]

    public class AttributeCompletion : IHtmlCompletionListFilter
    {
        private readonly DothtmlCompletionContextProvider dotvvmContextProvider;
        private readonly IHtmlCompletionLogic htmlCompletionLogic;
        private readonly IGlyphService glyphService;
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public AttributeCompletion(DothtmlCompletionContextProvider dotvvmContextProvider, IHtmlCompletionLogic htmlCompletionLogic, IGlyphService glyphService, IThreadingService threadingService)
        {
            this.dotvvmContextProvider = dotvvmContextProvider;
            this.htmlCompletionLogic = htmlCompletionLogic;
            this.glyphService = glyphService;
            this.threadingService = threadingService;
        }

        /// <summary>
        ///  Here the completions are filtered and changed.
        ///  First we get completion items that should be shown.
        ///  Then all html completions items are saved and the completion list is cleared(completions.Clear()).
        ///  
        ///  The next step is to add our completion items to the list(completions.Add(newItem).
        ///  The newItemsNames hashset is holding the added item names so the duplicate html completion items 
        ///  can be changed to begin with html:.
        /// </summary>
        public void FilterCompletionList(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            // The filter interface is synchronous, so the async work is run to completion here
            // before the editor goes on to use the list.
            threadingService.RunBlocking(async () => await FilterCompletionListAsync(completions, context));
        }

        public async Task FilterCompletionListAsync(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            // Only a placeholder; the out argument of CreateCompletionItems overwrites it.
            var allowHtmlAttributes = false;
            var dothtmlContext = await dotvvmContextProvider.GetContextAsync(context.Session.TextView);

            // Returning early leaves the editor's original HTML items untouched.
            if (!dothtmlContext.IsEverythingOk)
            {
                return;
            }

            var attributeCompletions = CreateCompletionItems(context.Session, dothtmlContext, out allowHtmlAttributes);
            // The HTML items are copied first because Clear empties the very list the editor
            // passed in.
            var oldCompletions = completions.ToArray();
            completions.Clear();
            
            // Case-insensitive, so a DotVVM item "Class" also marks the HTML item "class" as
            // clashing.
            var newItemsNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var completion in attributeCompletions)
            {
                completions.Add(completion);
                newItemsNames.Add(completion.DisplayText);
            }

            // When HTML attributes are not allowed, the list keeps only the DotVVM items.
            if (allowHtmlAttributes)
            {
                foreach (var completion in oldCompletions)
                {
                    if (newItemsNames.Contains(completion.DisplayText))
                    {
                        // A clashing HTML item stays available under a prefix. For example,
                        // "class" shows as "class (html)" and inserts "html:class". The caret
                        // offset counts back from the end of the insertion, so the prefix leaves
                        // it as it is.
                        completion.DisplayText += " (html)";
                        completion.InsertionText = "html:" + completion.InsertionText;
                    }

                    // Items without a clash are added back unchanged, after all DotVVM items.
                    completions.Add(completion);
                }
            }
        }

        /// <summary>
        /// The out value is set as soon as GetAttributeNames returns, but Select is lazy, so the
        /// completion objects are only created while the foreach over the result runs.
        /// </summary>
        private IEnumerable<HtmlCompletion> CreateCompletionItems(ICompletionSession completionSession, DothtmlEditorContext dothtmlContext, out bool allowHtmlAttributes) =>
            htmlCompletionLogic
                .GetAttributeNames(dothtmlContext, out allowHtmlAttributes)
                .Select(reqCompletion => CreateSimpleHtmlCompletion(completionSession, reqCompletion));

        private SimpleHtmlCompletion CreateSimpleHtmlCompletion(ICompletionSession completionSession, HtmlCompletionLogic.CompletionInfo completionInfo)
        {
            // For an item "Text" with value marks, the insertion is Text="" and the caret sits 2
            // characters before its end, just ahead of the opening quote; retriggering then
            // reopens completion for the value.
            var offset = completionInfo.AppendValueMarks ? 2 : 0;
            var suffix = completionInfo.AppendValueMarks ? "=\"\"" : "";         // Appends quotes and positions caret after the '=' to encourage starting value binding

            return new SimpleHtmlCompletion(
                displayText: completionInfo.Text,
                description: completionInfo.GetDescription(),
                insertion: completionInfo.Text + suffix,
                glyph: GetCompletionGlyph(completionInfo),
                session: completionSession,
                charactersBeforeCaret: offset,
                retriggerIntellisense: completionInfo.AppendValueMarks)
            {
                SortingPriority = completionInfo.Priority + 5
            };
        }

        /// <summary>
        /// Delegate-typed properties of a DesignTimeControlAttributeDescriptor get the event group,
        /// and everything else, including other descriptor kinds, gets the property group. The item
        /// kind is picked in order: a priority above 100, e.g. 150, gives friend whatever the name;
        /// otherwise a dotted name such as A.B gives shortcut; otherwise it is public.
        /// </summary>
        private System.Windows.Media.ImageSource GetCompletionGlyph(HtmlCompletionLogic.CompletionInfo completion) => 
            glyphService.GetGlyph(
                (completion.PropertyDescriptor as DesignTimeControlAttributeDescriptor)?.PropertyType?.IsAssignableTo(typeof(System.Delegate)) == true ? 
                    StandardGlyphGroup.GlyphGroupEvent : StandardGlyphGroup.GlyphGroupProperty, 
                completion.Priority > 100 ? StandardGlyphItem.GlyphItemFriend : 
                    completion.Text.Contains('.') ? StandardGlyphItem.GlyphItemShortcut : StandardGlyphItem.GlyphItemPublic);
    }
}
