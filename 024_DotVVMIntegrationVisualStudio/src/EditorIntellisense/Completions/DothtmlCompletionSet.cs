using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.Web.Editor.Completion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    /// <summary>
    /// Completion set that adds matching on word parts when the base prefix match fails.
    /// </summary>
    public class DothtmlCompletionSet : WebCompletionSet
    {
        public DothtmlCompletionContext Context { private set; get; }
        /// <summary>
        /// Caches the pattern for the last typed text, because matching is run for every entry with
        /// the same text.
        /// </summary>
        private string lastText;
        private OptimizedPattern lastRegex;

        public DothtmlCompletionSet(ITrackingSpan applicableTo, DothtmlCompletionContext context, IEnumerable<Completion> completions)
            : base("DothtmlCompletionSet", "DotVVM", applicableTo, completions, Enumerable.Empty<Completion>())
        {
            Context = context;
            var firstEntry = completions?.OfType<CompletionEntry>().FirstOrDefault();
            if (firstEntry?.Session != null)
            {
                CompletionController = Microsoft.Web.Editor.Services.ServiceManager.GetService<Microsoft.Html.Editor.Completion.HtmlCompletionController>(firstEntry.Session.TextView);
            }
        }

        /// <summary>
        /// Turns the typed text into a regex plus the words it must contain. With "DD", each
        /// capital may appear anywhere later in the name, case-sensitively, or at the current
        /// position.
        /// </summary>
        protected OptimizedPattern CreateRegexFromTypedText(string typedText)
        {
            if (typedText == lastText)
                return lastRegex;

            var pattern = new StringBuilder();

            // Each humped section must match, but they don't have to be contiguous, so we allow arbitrary characters between them
            //
            // Further, each humped section can match some prefix of the incoming text, not just the entire piece.
            // For example, if 'DD' is typed, we want DateAndDuration to appear in the list.

            // Note: Visual Studio does not match on word parts, only on the whole name (Which is... why this code exists)
            var words = new List<string>();
            StringBuilder currentWord = new StringBuilder();
            char previous = '\0';
            int wordCount = 0;
            foreach (var c in typedText)
            {
                // From the fifth word on, every character is appended literally, so the number of
                // humped alternatives stays bounded.
                if ((char.IsLetter(c) && char.IsLower(c)) || (char.IsDigit(c) && char.IsDigit(previous)) || wordCount > 3)
                {
                    // the current character may still be a part of the same humped section, so just append it to the 
                    // regex and move on; we deal with generating the humped alternatives on the next branch
                    if (previous == '\0')
                        pattern.Append(".*");
                    pattern.Append(Regex.Escape(c.ToString()));
                    currentWord.Append(c);
                }
                else
                {
                    wordCount++;
                    // The word built so far, which can be empty, becomes a required substring for
                    // the cheap pre-check.
                    words.Add(currentWord.ToString());
                    currentWord.Clear();
                    currentWord.Append(c);
                    pattern.Append(string.Format("(.*(?-i:{0})|{1})", Regex.Escape(c.ToString()), Regex.Escape(c.ToString())));
                }

                // After punctuation anything may follow, and the word is closed.
                if (char.IsPunctuation(c))
                {
                    pattern.Append(".*");
                    words.Add(currentWord.ToString());
                    currentWord.Clear();
                }

                previous = c;
            }
            lastText = typedText;
            return lastRegex = new OptimizedPattern(new Regex(pattern.ToString(), RegexOptions.IgnoreCase), words.ToArray());
        }

        protected override MatchResult ComputeMatchResult(CompletionEntry entry, string typedText)
        {
            var baseResult = base.ComputeMatchResult(entry, typedText);
            // A full prefix match from the base class is kept, so its ranking is unchanged.
            if (baseResult.MatchesPartially && baseResult.MatchLength == typedText.Length)
                return baseResult;

            if (entry == null)
                return baseResult;

            var regex = CreateRegexFromTypedText(typedText);
            if (regex.IsMatch(entry.DisplayText) || regex.IsMatch(entry.InsertionText))
            {
                // Any fuzzy hit reports the whole typed length as matched.
                return new MatchResult
                {
                    MatchesPartially = true,
                    MatchLength = typedText.Length,
                    SelectionMatchPriority = entry.SelectionMatchPriority
                };
            }
            else
            {
                return new MatchResult();
            }
        }
    }

    /// <summary>
    /// Runs a cheap length check and substring checks before the regex. The minimum length is the
    /// sum of the required word lengths, so "Date" and "Dur" need 7.
    /// </summary>
    public class OptimizedPattern
    {
        public Regex Regex { private set; get; }
        public string[] MustContainWords { private set; get; }
        public int MinimalLength { private set; get; }

        public OptimizedPattern(Regex regex, string[] mustContain)
        {
            this.Regex = regex;
            this.MustContainWords = mustContain;
            this.MinimalLength = mustContain.Sum(m => m.Length);
        }

        public bool IsMatch(string str)
        {
            if (str.Length < this.MinimalLength) return false;
            foreach (var m in MustContainWords)
            {
                // The check is case-insensitive, like the regex.
                if (str.IndexOf(m, 0, StringComparison.OrdinalIgnoreCase) < 0) return false;
            }
            return Regex.IsMatch(str);
        }
    }
}
