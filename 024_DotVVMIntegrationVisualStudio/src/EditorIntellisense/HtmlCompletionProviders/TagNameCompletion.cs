/*
 * Reworks the HTML editor's tag-name completion list for dothtml files. It first strips known
 * DotVVM namespace prefixes from the built-in entries. If the DotVVM context is usable, it then
 * rebuilds the list from IHtmlCompletionLogic element names. The original HTML entries are
 * reinserted where the HtmlGenericControl item appears, and the DotvvmMarkupControl item is
 * skipped. Entries with duplicate insertion text are then removed, keeping the first. Finally, a
 * server-side comment snippet is appended whenever the list is not empty.
 */
using Microsoft.Html.Editor.Completion;
using Microsoft.Html.Editor.Completion.Def;
using Microsoft.VisualStudio.Language.Intellisense;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.DotvvmSubType.ProjectExtensions.PropertyPages;
using System.Reflection;
using System.Windows.Media.Imaging;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    [Export(typeof(IHtmlCompletionListFilter))]
    [HtmlCompletionFilter("Children")]
    [ContentType("dothtml")]
    public class TagNameCompletion : IHtmlCompletionListFilter
    {
        private readonly DothtmlCompletionContextProvider dotvvmContextProvider;
        private readonly IGlyphService glyphService;
        private readonly IHtmlCompletionLogic htmlCompletionLogic;

        /// <summary>
        /// The icon is created lazily, so the embedded resource is read at most once and only when
        /// a markup control item first needs it.
        /// </summary>
        private static readonly Lazy<ImageSource> dotcontrolIcon = new Lazy<ImageSource>(() =>
           BitmapFrame.Create(typeof(DotvvmPropertyPageProjectFlavor).Assembly.GetManifestResourceStream("DotVVM.Integration.VisualStudio.DotvvmSubType.Resources.dotControl256.ico")));


        [ImportingConstructor]
        public TagNameCompletion(DothtmlCompletionContextProvider dotvvmContextProvider, IHtmlCompletionLogic htmlCompletionLogic, IGlyphService glyphService)
        {
            this.dotvvmContextProvider = dotvvmContextProvider;
            this.htmlCompletionLogic = htmlCompletionLogic;
            this.glyphService = glyphService;
        }

        public void FilterCompletionList(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            AddAndFilterDothtmlCompletions(completions, context);

            // The comment snippet is offered only when some tag completion exists.
            if (completions.Count > 0)
            {
                // The offset of 4 places the caret right after "%-- ", between the two spaces of
                // the inserted text.
                completions.Add(new HtmlCompletion("<%--", "%--  --%>", "Dothtml server-side comment", null, "", context.Session)
                {
                    CaretOffsetUponInsertion = 4,
                    CharactersBeforeCaret = 0
                });
            }
        }
        
        protected void AddAndFilterDothtmlCompletions(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            var dotvvmContext = dotvvmContextProvider.GetContext(context.Session);
            // Prefixes come from the DotVVM context and are matched against each built-in entry
            // below.
            var prefixes = dotvvmContext.GetPrefixHierarchy();

            //remove namespace prefixes from inbuilt completions
            foreach (var completion in completions)
            {
                // If no prefix matches, FirstOrDefault gives null and null + ":" is just ":", so a
                // normal tag name is left as it is. For example, with prefix "dot", "dot:Button"
                // becomes "Button".
                var prefix = prefixes.FirstOrDefault(p => completion.InsertionText.StartsWith(p + ":", StringComparison.Ordinal)) + ":";
                completion.DisplayText = RemoveFromStart(completion.DisplayText, prefix, StringComparison.Ordinal);
                completion.InsertionText = RemoveFromStart(completion.InsertionText, prefix, StringComparison.Ordinal);
            }
            
            // When the context is not usable, the built-in list is kept with its prefixes stripped
            // and no DotVVM items are added.
            if (!dotvvmContext.IsEverythingOk)
                return;

            // A snapshot is taken before clearing so the built-in HTML entries can be re-added
            // later.
            var originalCompletions = completions.ToArray();
            completions.Clear();

            var completionResult = htmlCompletionLogic.GetElementNames(dotvvmContext);
            foreach (var item in completionResult)
            {
                if(item.Text.EndsWith(":HtmlGenericControl", StringComparison.Ordinal))
                {
                    // The built-in entries stand in for the generic control item and are inserted
                    // at its position in the rebuilt list.
                    completions.AddRange(originalCompletions);
                }
                else if (item.Text.EndsWith(":DotvvmMarkupControl", StringComparison.Ordinal))
                {
                    // exclude DotvvmMarkupControl root element as it can't be used in markup twice
                    continue;
                }
                else
                {

                    // Plain elements get the XML item glyph; the checks below may replace it.
                    var glyph = glyphService.GetGlyph(StandardGlyphGroup.GlyphXmlItem, StandardGlyphItem.GlyphItemPublic);
                    if (item.PropertyDescriptor != null)
                    {
                        // Items with a property descriptor get a property glyph. A name containing
                        // a dot gets the shortcut variant.
                        glyph = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupProperty,
                            item.Text.Contains('.') ?
                                StandardGlyphItem.GlyphItemShortcut :
                                StandardGlyphItem.GlyphItemPublic);
                    }

                    if (item.Symbol != null)
                    {
                        // check for DotvvmMarkupControl
                        if ((item.Symbol as ITypeSymbol).BaseTypesAndSelf().Any(b => b.FullName() == typeof(DotvvmMarkupControl).FullName))
                        {
                            glyph = dotcontrolIcon.Value;
                        }
                    }

                    var completion = new SimpleHtmlCompletion(item.Text, item.GetDescription(), item.Text, glyph, context.Session, 0, false)
                    {
                        SortingPriority = item.Priority + 10
                    };
                    completions.Add(completion);
                }
            }

            // The loop iterates over a copy so items can be removed from the live list.
            // HashSet.Add returns false for a repeat, so the first entry with a given insertion
            // text stays and later ones are removed.
            var set = new HashSet<string>();
            //html completion list have to have distinct insert text
            foreach (var item in completions.ToList())
                if (!set.Add(item.InsertionText))
                    completions.Remove(item);
        }
        
        /// <summary>
        /// Strips start from str only when str begins with it; otherwise str comes back unchanged.
        /// For example, ("dot:Button", "dot:") gives "Button".
        /// </summary>
        static string RemoveFromStart(string str, string start, StringComparison comparison = StringComparison.Ordinal)
        {
            if (str.StartsWith(start, comparison))
                return str.Substring(start.Length);
            return str;
        }
    }
}
