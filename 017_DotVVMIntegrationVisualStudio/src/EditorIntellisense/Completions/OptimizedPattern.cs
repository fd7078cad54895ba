/*
 * A regex paired with cheap prefilters: a length check and case-insensitive substring tests reject
 * strings before the regex runs.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    public class OptimizedPattern
    {
        public Regex Regex { get; }

        public string[] MustContainWords { get; }

        public int MinimalLength { get; }

        public OptimizedPattern(Regex regex, string[] mustContain)
        {
            this.Regex = regex;
            this.MustContainWords = mustContain;
            // The sum of word lengths: ["get", "Name"] gives 7, so any shorter string is rejected
            // at once.
            this.MinimalLength = mustContain.Sum(m => m.Length);
        }

        public bool IsMatch(string str)
        {
            if (str.Length < this.MinimalLength)
            {
                return false;
            }
            foreach (string word in MustContainWords)
            {
                if (str.IndexOf(word, 0, StringComparison.OrdinalIgnoreCase) < 0)
                    return false;
            }
            return Regex.IsMatch(str);
        }
    }
}
