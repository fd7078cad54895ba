/*
 * Adjusts the HTML editor's element-name completion list for dothtml files. FilterCompletionList
 * waits on asynchronous work that first strips known tag prefixes from the HTML entries. When the
 * dothtml context is fully set up, that work rebuilds the list from DotVVM's element names,
 * splices the original HTML entries in where HtmlGenericControl appears, and drops duplicates by
 * inserted text. Afterwards a server-side comment entry is appended whenever the list is not
 * empty.
 */
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DotVVM.Integration.VisualStudio.DotvvmSubType.ProjectExtensions.PropertyPages;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    /// <summary>
    /// Tag name completion provider which provides Dothtml completions (not only HTML).
    /// </summary>
    [ContentType("dothtml")]
    [HtmlCompletionFilter("Children")]
    [Export(typeof(IHtmlCompletionListFilter))]
    public class TagNameCompletion : IHtmlCompletionListFilter
    {
        private readonly DothtmlCompletionContextProvider dotvvmContextProvider;
        private readonly IThreadingService threadingService;
        private readonly IGlyphService glyphService;
        private readonly IHtmlCompletionLogic htmlCompletionLogic;

        /// <summary>
        /// MEF supplies the context provider, threading service, element-name logic and glyph
        /// service that the filtering below depends on.
        /// </summary>
        [ImportingConstructor]
        public TagNameCompletion(DothtmlCompletionContextProvider dotvvmContextProvider, IThreadingService threadingService,
            IHtmlCompletionLogic htmlCompletionLogic, IGlyphService glyphService)
        {
            this.dotvvmContextProvider = dotvvmContextProvider;
            this.threadingService = threadingService;
            this.htmlCompletionLogic = htmlCompletionLogic;
            this.glyphService = glyphService;
        }

        /// <summary>
        /// RunBlocking lets this synchronous editor callback wait for the asynchronous context
        /// lookup and list rebuild.
        /// </summary>
        public void FilterCompletionList(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            // The Dothtml completions are added and filtered before this method goes on to append
            // the server-side comment entry below.
            threadingService.RunBlocking(async () => { await AddAndFilterDothtmlCompletionsAsync(completions, context); });

            //We want to thread everything except of the server-side comment as if it was not (only) HTML
            if (completions.Count > 0)
            {
                // The inserted text is "%--  --%>", and caret offset 4 lands after "%-- ", between
                // the two spaces, so typing starts inside the comment.
                completions.Add(new HtmlCompletion("<%--", "%--  --%>", "Dothtml server-side comment", null, "", context.Session) { CaretOffsetUponInsertion = 4 });
            }
        }

        /// <summary>
        /// Provides completion values from inside the Element node.
        /// </summary>
        protected async Task AddAndFilterDothtmlCompletionsAsync(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            var dotvvmContext = await dotvvmContextProvider.GetContextAsync(context.Session);

            //Remove a known dothtml prefix from inside since we will add the right completion later
            var dothtmlPrefixHierarchy = dotvvmContext.GetPrefixHierarchy();
            foreach (var completion in completions)
            {
                // When no prefix matches, FirstOrDefault gives null, and null + ":" is ":", so
                // only a leading colon could be removed. With x in the hierarchy, "x:Abc" becomes
                // "Abc" in both display and insertion text.
                var prefix = dothtmlPrefixHierarchy.FirstOrDefault(p => completion.InsertionText.StartsWith(p + ":", StringComparison.Ordinal)) + ":";
                completion.DisplayText = RemoveFromStart(completion.DisplayText, prefix);
                completion.InsertionText = RemoveFromStart(completion.InsertionText, prefix);
            }


            var contextInitialized = dotvvmContext.IsEverythingOk;
            // Without a fully initialized context, the prefix-stripped HTML entries are kept as
            // they are and no DotVVM entries are added.
            if (!contextInitialized)
            {
                return;
            }

            // Update the HTML completions with our own logic 
            var htmlCompletions = completions.ToArray();
            // The HTML entries are copied out first because the list is cleared and refilled in
            // the order GetElementNamesAsync returns.
            completions.Clear();

            var completionInfos = await htmlCompletionLogic.GetElementNamesAsync(dotvvmContext);
            foreach (var completionInfo in completionInfos)
            {
                // replace the HtmlGenericControl occurrences with native HTML completions 
                if (completionInfo.Text.EndsWith(":HtmlGenericControl", StringComparison.Ordinal))
                {
                    // The whole set of HTML entries goes in at this position; if several such
                    // element names occur, the repeats are removed by the duplicate filter below.
                    completions.AddRange(htmlCompletions);
                }
                else if (!completionInfo.Text.EndsWith(":DotvvmMarkupControl", StringComparison.Ordinal))
                {
                    // resolve glyph
                    var glyph = glyphService.GetGlyph(StandardGlyphGroup.GlyphXmlItem, StandardGlyphItem.GlyphItemPublic);
                    // Property entries get a property icon, using the shortcut variant when their
                    // text contains a dot.
                    if (completionInfo.PropertyDescriptor != null)
                    {
                        glyph = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupProperty, completionInfo.Text.Contains(".") ? StandardGlyphItem.GlyphItemShortcut : StandardGlyphItem.GlyphItemPublic);
                    }
                    if (completionInfo.Symbol != null)
                    {
                        // A type that is DotvvmMarkupControl or derives from it, compared by full
                        // name, gets the embedded markup-control icon instead.
                        if (completionInfo.Symbol is ITypeSymbol typeSymbol && typeSymbol.BaseTypesAndSelf().Any(b => b.FullName() == typeof(DotvvmMarkupControl).FullName))
                        {
                            glyph = dotcontrolIcon.Value;
                        }
                    }

                    // add new completion
                    var completion = new SimpleHtmlCompletion(completionInfo.Text, completionInfo.GetDescription(), completionInfo.Text, glyph, context.Session)
                    {
                        SortingPriority = completionInfo.Priority + 10
                    };
                    completions.Add(completion);
                }
            }

            // filter duplicate values
            var set = new HashSet<string>();
            // Iterates over a copy so entries can be removed from the live list. Afterwards only
            // one entry remains for each insertion text.
            foreach (var completion in completions.ToList())
            {
                if (!set.Add(completion.InsertionText))
                {
                    completions.Remove(completion);
                }
            }
        }


        /// <summary>
        /// Uses ordinal comparison by default and returns the string unchanged when it does not
        /// begin with start; for example, ("x:Abc", "x:") gives "Abc".
        /// </summary>
        private static string RemoveFromStart(string str, string start, StringComparison comparison = StringComparison.Ordinal)
        {
            return str.StartsWith(start, comparison) ? str.Substring(start.Length) : str;
        }

        /// <summary>
        /// Loaded on first use from an embedded resource in the assembly that contains
        /// DotvvmPropertyPageProjectFlavor, then shared by all instances.
        /// </summary>
        private static readonly Lazy<ImageSource> dotcontrolIcon = new Lazy<ImageSource>(() => BitmapFrame.Create(typeof(DotvvmPropertyPageProjectFlavor).Assembly.GetManifestResourceStream("DotVVM.Integration.VisualStudio.DotvvmSubType.Resources.dotControl256.ico")));
    }
}
