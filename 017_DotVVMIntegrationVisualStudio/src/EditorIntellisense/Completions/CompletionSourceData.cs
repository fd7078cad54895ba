/*
 * Holds one result of completion lookup: a list of completions, the text span they apply to, and
 * whether HTML completions should be discarded, with all three fixed at construction.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    internal class CompletionSourceData
    {
        public CompletionSourceData(List<SimpleDothtmlCompletion> completions,
            Span insertionSpan, bool discardHtmlCompletions)
        {
            // The caller's list is stored as given, so later changes to that list still show
            // through Completions.
            this.Completions = completions;
            InsertionSpan = insertionSpan;
            DiscardHtmlCompletions = discardHtmlCompletions;
        }

        public List<SimpleDothtmlCompletion> Completions { get; }
        public Span InsertionSpan { get; }
        public bool DiscardHtmlCompletions { get; }
    }
}
