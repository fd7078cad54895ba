/*
 * Adjusts the HTML editor's element-name completions in dothtml files. The editor's items first
 * lose any leading prefix taken from the context's prefix hierarchy. If the DotVVM context is
 * usable, the list is then rebuilt from htmlCompletionLogic's element names: the saved HTML items
 * are spliced in where the HtmlGenericControl entry appears, each entry gets an icon, and later
 * duplicates by insertion text are removed. After that async work finishes, a server-side comment
 * snippet is appended whenever the list is not empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    [Export(typeof(IHtmlCompletionListFilter))]
    [ContentType("dothtml")]
    [HtmlCompletionFilter("Children")]
    public class TagNameCompletion : IHtmlCompletionListFilter
    {
        private readonly DothtmlCompletionContextProvider dotvvmContextProvider;
        private readonly IThreadingService threadingService;
        private readonly IGlyphService glyphService;
        private readonly IHtmlCompletionLogic htmlCompletionLogic;

        [ImportingConstructor]
        public TagNameCompletion(
            DothtmlCompletionContextProvider dotvvmContextProvider,
            IThreadingService threadingService,
            IHtmlCompletionLogic htmlCompletionLogic,
            IGlyphService glyphService
        )
        {
            this.dotvvmContextProvider = dotvvmContextProvider;
            this.threadingService = threadingService;
            this.htmlCompletionLogic = htmlCompletionLogic;
            this.glyphService = glyphService;
        }

        public void FilterCompletionList(IList<Microsoft.WebTools.Languages.Html.Editor.Completion.HtmlCompletion> completions, HtmlCompletionContext context)
        {
            // Completes before the comment item below is added, so the list is not changed after
            // this method returns.
            threadingService.RunBlocking(async () =>
            {
                await AddAndFilterDothtmlCompletionsAsync(completions, context);
            });

            // Added only to a non-empty list; the caret offset of 4 equals the length of "<%--",
            // so the caret lands right after the inserted text.
            if (completions.Count > 0)
            {
                completions.Add(new Microsoft.WebTools.Languages.Html.Editor.Completion.HtmlCompletion(
                    insertionText: "<%--", // %-- --%>
                    descriptionText: "%--  --%>",
                    displayText: "Dothtml server-side comment",
                    glyph: null,
                    tooltipText: "",
                    session: context.Session) { CaretOffsetUponInsertion = 4 });
            }
        }

        protected async Task AddAndFilterDothtmlCompletionsAsync(IList<Microsoft.WebTools.Languages.Html.Editor.Completion.HtmlCompletion> completions,
            HtmlCompletionContext context)
        {
            var dothtmlContext = await dotvvmContextProvider.GetContextAsync(context.Session.TextView);

            // The prefix stripping below runs even when the context is not usable, because it
            // comes before the IsEverythingOk check.
            var prefixHierarchy = dothtmlContext.GetPrefixHierarchy();

            foreach (var completion in completions)
            {
                // E.g. with hierarchy "dot" and insertion text "dot:Button", prefixToRemove is
                // "dot:" and the text becomes "Button"; with no matching prefix, FirstOrDefault
                // gives null and null + ":" is ":", so only a leading colon would be stripped.
                var prefixToRemove = prefixHierarchy.FirstOrDefault(p => completion.InsertionText.StartsWith(p + ":", StringComparison.Ordinal)) + ":";
                // Display text is stripped only if it also starts with the same prefix.
                completion.DisplayText = RemoveFromStart(completion.DisplayText, prefixToRemove);
                completion.InsertionText = RemoveFromStart(completion.InsertionText, prefixToRemove);
            }

            if (!dothtmlContext.IsEverythingOk) return;

            // Snapshot of the HTML editor's items, so they can be reinserted after the list is
            // cleared.
            var htmlCompletions = completions.ToArray();
            completions.Clear();

            foreach (var ns in await htmlCompletionLogic.GetElementNamesAsync(dothtmlContext))
            {
                // The HTML items take this entry's position in the new order; if no such entry is
                // returned, they are dropped.
                if (ns.Text.EndsWith(":HtmlGenericControl", StringComparison.Ordinal))
                {
                    completions.AddRange(htmlCompletions);
                    continue;
                }
                else if (ns.Text.EndsWith(":DotvvmMarkupControl", StringComparison.Ordinal))
                {
                    // The entry for DotvvmMarkupControl itself is not offered.
                    continue;
                }
                var icon = glyphService.GetGlyph(
                    StandardGlyphGroup.GlyphXmlItem,
                    StandardGlyphItem.GlyphItemPublic);

                if (ns.PropertyDescriptor != null)
                {
                    // Property entries get the property glyph, or its shortcut variant when the
                    // name contains a dot.
                    icon = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupProperty, ns.Text.Contains('.') ? StandardGlyphItem.GlyphItemShortcut : StandardGlyphItem.GlyphItemPublic);
                }

                if (ns.Symbol != null)
                {
                    // Types that are DotvvmMarkupControl or derive from it, compared by full name,
                    // get the shared markup-control icon.
                    if ((ns.Symbol as Microsoft.CodeAnalysis.ITypeSymbol).BaseTypesAndSelf().Any(b => b.FullName() == typeof(DotvvmMarkupControl).FullName))
                    {
                        icon = dotcontrolIcon.Value;
                    }
                }

                // E.g. an entry with Priority 5 gets SortingPriority 15.
                var item =
                    new SimpleHtmlCompletion(ns.Text, ns.GetDescription(), ns.Text, icon, context.Session, 0, false)
                    {
                        SortingPriority = ns.Priority + 10
                    };
                completions.Add(item);
            }

            // filter duplicities
            var existingCompletions = new HashSet<string>(StringComparer.Ordinal);
            // Iterates over a copy because items are removed from the list. The first item with a
            // given insertion text wins, so an HTML item placed earlier hides a later DotVVM item
            // with the same text. The comparison is ordinal, so names that differ only in case are
            // both kept.
            foreach (var completion in completions.ToList())
            {
                if (!existingCompletions.Add(completion.InsertionText))
                {
                    completions.Remove(completion);
                }
            }
        }

        /// <summary>
        /// Uses ordinal comparison by default and returns str unchanged when it does not start with
        /// start.
        /// </summary>
        static string RemoveFromStart(string str, string start, StringComparison comparison = StringComparison.Ordinal)
        {
            if (str.StartsWith(start, comparison))
                return str.Substring(start.Length);
            return str;
        }

        /// <summary>
        /// The markup-control icon lives in the project-subtype assembly, which is not part of this
        /// build; a blank placeholder image stands in for it. Created once on first use and shared
        /// by all instances.
        /// </summary>
        static readonly Lazy<ImageSource> dotcontrolIcon = new Lazy<ImageSource>(() =>
            BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4));
    }
}
