/*
 * Treats two IntelliSense completions as equal when their display text matches, whatever else
 * differs, and hashes on that same text; the static constructor creates the one shared comparer
 * exposed through Instance.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    public class CompletionEqualityComparer : IEqualityComparer<Completion>
    {
        static CompletionEqualityComparer()
        {
            CompletionEqualityComparer.Instance = new CompletionEqualityComparer();
        }

        public static IEqualityComparer<Completion> Instance { get; private set; }
        public bool Equals(Completion x, Completion y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            // Two nulls are equal and one null is unequal; otherwise string.Equals(string)
            // compares ordinally and case-sensitively, so "Text" and "text" stay distinct.
            return x.DisplayText.Equals(y.DisplayText);
        }

        public int GetHashCode(Completion obj)
        {
            return obj.DisplayText.GetHashCode();
        }
    }
}
