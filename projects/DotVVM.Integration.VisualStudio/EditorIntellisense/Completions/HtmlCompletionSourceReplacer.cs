using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Shared.Editor.Completion;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    /// <summary> 'Created' only on dothtml files </summary>
    [Export(typeof(ICompletionSourceProvider))]
    [ContentType("dothtml")]
    [Name("htmlcompletionreplacer")]
    [Order(After = "HTML Completion Source Provider")]
    public class HtmlCompletionSourceReplacerProvider : ICompletionSourceProvider
    {
        /// <summary>
        /// Called by Visual Studio to create a completion source.
        /// </summary>
        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer) => new HtmlCompletionSourceReplacer();
    }

    /// <summary>
    /// Provides completions to the completion session.
    /// </summary>
    public class HtmlCompletionSourceReplacer : ICompletionSource
    {
        /// <summary>
        /// Provides html completions for the given session.
        /// </summary>
        /// <param name="session">Contains information about the session.</param>
        /// <param name="completionSets">Provides storage for the completion sets.</param>
        public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            // Sets are replaced in place so their order in the session stays the same.
            for (int i = 0; i < completionSets.Count; i++)
            {
                if (completionSets[i] is HtmlCompletionSet)
                {
                    var htmlCompletionSet = completionSets[i].CastTo<HtmlCompletionSet>();

                    // Sets that already have a presenter provider are left untouched; only plain
                    // HTML sets are swapped for the loose-matching set.
                    if (!htmlCompletionSet.CompletionProviders.OfType<IHtmlCompletionPresenterProvider>().Any())
                    {
                        // The context is null because this set carries only HTML suggestions and
                        // no dothtml context.
                        completionSets[i] = new DothtmlCompletionSet(htmlCompletionSet.ApplicableToCommittedSpan, null, htmlCompletionSet.Completions);
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }

}
