/*
 * For dothtml buffers, and ordered after the HTML completion source provider, the replacer walks
 * the completion sets already in the session. It swaps qualifying HTML sets for
 * DothtmlCompletionSet. The swap keeps their committed span and completions, so those entries are
 * filtered with DothtmlCompletionSet's word-part matching instead.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using Microsoft.Html.Editor.Completion;
using Microsoft.Html.Editor.Completion.Def;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Editor;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    /// <summary>
    /// This completion source replaces HTmlCompletionSources with DothtmlCompletionSet - where possible (so only when HtmlCompletionSet has no completion providers).
    /// </summary>
    [Export(typeof(ICompletionSourceProvider)), ContentType("dothtml"), Name("htmlcompletionreplacer"), Order(After = "HTML Completion Source Provider")]
    public class HtmlCompletionSourceReplacerProvider : ICompletionSourceProvider
    {
        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {
            // The replacer keeps no state, so a fresh instance per buffer is enough.
            return new HtmlCompletionSourceReplacer();
        }
    }

    public class HtmlCompletionSourceReplacer : ICompletionSource
    {
        public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            for (int i = 0; i < completionSets.Count; i++)
            {
                if (completionSets[i] is HtmlCompletionSet)
                {
                    var htmlCompletionSet = completionSets[i].CastTo<HtmlCompletionSet>();
                    // Sets whose providers include a presenter provider are left untouched.
                    if (!htmlCompletionSet.CompletionProviders.OfType<IHtmlCompletionPresenterProvider>().Any())
                    {
                        // The set is replaced at the same index, which keeps the list order. A
                        // null context is passed because no DotVVM context exists here, and the
                        // set takes its controller from the first entry's session.
                        completionSets[i] =
                            new DothtmlCompletionSet(
                                htmlCompletionSet.ApplicableToCommittedSpan,
                                null,
                                htmlCompletionSet.Completions
                            );
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
