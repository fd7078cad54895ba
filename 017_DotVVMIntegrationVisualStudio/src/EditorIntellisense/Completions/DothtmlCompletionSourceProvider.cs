/*
 * Holds two things for dothtml buffers. First, a source provider, ordered after the HTML one,
 * whose source swaps any HTML completion set that lacks a presenter provider for a
 * DothtmlCompletionSet with the same span and completions but a null context, so those sets get
 * DotVVM's matching. Second, the entry classes SimpleDothtmlCompletion and SimpleHtmlCompletion
 * that completion providers return.
 */
using Microsoft.VisualStudio.Utilities;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Shared.Editor.Completion;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Html;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Shared.Editor.Services;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using static DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.FunctionalExtensions;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    // replaces HTML completion sets that offer no presenter providers
    [Export(typeof(ICompletionSourceProvider))]
    [ContentType("dothtml")]
    [Name("htmlcompletionreplacer")]
    [Order(After = "HTML Completion Source Provider")]
    public class HtmlCompletionSourceReplacerProvider : ICompletionSourceProvider
    {
        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {
            // A new source is created on every call, with no per-buffer caching.
            return new HtmlCompletionSourceReplacer();
        }
    }
    public class HtmlCompletionSourceReplacer : ICompletionSource
    {
        public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            // Sets are replaced in place by index, so their order in the list is kept; sets of
            // other types are left unchanged.
            for (int i = 0; i < completionSets.Count; ++i)
            {
                // check to see if this is an HTML completion set
                if (completionSets[i] is HtmlCompletionSet)
                {
                    // cast to an HtmlCompletionSet so we can determine availability of resolve providers
                    var htmlSet = completionSets[i].CastTo<HtmlCompletionSet>();

                    // determine whether there are any available resolve providers
                    if (!htmlSet.CompletionProviders.OfType<IHtmlCompletionPresenterProvider>().Any())
                    {
                        // if there are no presenter providers for this set, it means this is a set
                        // we don't have any ability to add attribute name completions to, so let's
                        // just replace it with an DothtmlCompletionSet

                        completionSets[i] = new DothtmlCompletionSet(
                            htmlSet.ApplicableToCommittedSpan,
                            null/*context*/,
                            htmlSet.Completions);
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
    public class SimpleDothtmlCompletion : HtmlCompletion
    {
        /// <summary>
        /// Defaults to false and is not read in this class.
        /// </summary>
        public bool CompleteParentheses { get; set; } = false;

        /// <summary>
        /// Uses the display text as the insertion text too.
        /// </summary>
        public SimpleDothtmlCompletion(string displayText, ICompletionSession session) : this(displayText, displayText, session)
        {
        }

        /// <summary>
        /// Passes an empty description, no glyph, and the display text as automation text.
        /// </summary>
        public SimpleDothtmlCompletion(string displayText, string completionText, ICompletionSession session) : base(displayText, completionText, string.Empty, null, displayText, session)
        {
        }

        public SimpleDothtmlCompletion(string displayText, string completionText, ImageSource glyph, ICompletionSession session, int charactersBeforeCaret = 0, bool retriggerIntellisense = false, int priority = 0) : base(displayText, completionText, string.Empty, glyph, displayText, charactersBeforeCaret, retriggerIntellisense, session)
        {
            // The priority is stored negated as SelectionMatchPriority and unchanged as
            // SortingPriority. Example: priority 5 gives -5 and 5, and DirectiveCompletionSource
            // sorts on -SortingPriority, so this entry ranks ahead of priority 0.
            SelectionMatchPriority = -priority;
            SortingPriority = priority;
        }
    }

    public class SimpleHtmlCompletion : HtmlCompletion
    {
        /// <summary>
        /// insertion is passed to the base before description, and the automation text is always
        /// the attribute icon text.
        /// </summary>
        public SimpleHtmlCompletion(string displayText, string description, string insertion, ImageSource glyph, ICompletionSession session, int charactersBeforeCaret = 0, bool retriggerIntellisense = false) : base(displayText, insertion, description, glyph, HtmlIconAutomationText.AttributeIconText, charactersBeforeCaret, retriggerIntellisense, session)
        {
        }

    }
}
