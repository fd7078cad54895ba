/*
 * Decides, for each entry of the HTML editor's completion list in a dothtml file, whether it
 * matches the typed text. ComputeMatchResult first asks Roslyn's pattern matcher, reached through
 * reflection set up in static fields, and returns any answer it gives. Only when that path yields
 * null or throws does it fall back to the base matcher and then to a regex built from the typed
 * text. That regex is cached for the last typed text and wrapped in OptimizedPattern, which runs
 * cheap checks before the regex.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Shared.Editor.Completion;
using Microsoft.WebTools.Languages.Shared.Editor.Services;
using DotVVM.Framework.Utils;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    public class DothtmlCompletionSet : WebCompletionSet
    {
        /// <summary>
        /// Gets the context of the dothtml markup.
        /// </summary>
        public DothtmlCompletionContext Context { get; private set; }

        /// <summary>
        /// Each lookup builds on the previous one with ?., so a Roslyn type that is not found
        /// leaves the dependent fields null instead of failing type initialization.
        /// </summary>
        private static Type patternMatcherType = typeof(Microsoft.CodeAnalysis.Workspace).Assembly.GetType("Microsoft.CodeAnalysis.PatternMatching.PatternMatcher");
        private static MethodInfo matcherGetMatches = patternMatcherType?.GetMethod("GetMatches", new Type[] { typeof(string), typeof(bool) });
        private static Type completionHelperType = Type.GetType("Microsoft.CodeAnalysis.Completion.CompletionHelper, Microsoft.CodeAnalysis.Features");
        private static MethodInfo completionHelperGetMatcher = completionHelperType?.GetMethod("GetEnUSPatternMatcher", BindingFlags.Instance | BindingFlags.NonPublic);
        private static object? completionHelperInstance = completionHelperType is object ? ReflectionHelper.GetStaticField(completionHelperType, "CaseSensitiveInstance") : null;

        public DothtmlCompletionSet(ITrackingSpan applicableTo, DothtmlCompletionContext context, IEnumerable<Microsoft.VisualStudio.Language.Intellisense.Completion> completions)
            : base("DothtmlCompletionSet", "DotVVM", applicableTo, completions, Enumerable.Empty<Microsoft.VisualStudio.Language.Intellisense.Completion>())
        {
            // Context may be null, because HtmlCompletionSourceReplacer creates sets without one.
            this.Context = context;
            // When completions is null or holds no CompletionEntry, there is no session and
            // CompletionController stays unset.
            var session = !(completions is null) ? completions.OfType<CompletionEntry>().FirstOrDefault()?.Session : null;
            if (session is object)
                this.CompletionController = ServiceManager.GetService<HtmlCompletionController>(session.TextView);
        }

        /// <summary>
        /// Single-entry cache, so repeated calls with the same typed text build the regex once.
        /// </summary>
        private string? lastText;
        private OptimizedPattern? lastRegex;
        /// <summary> Creates a regex that will match the typed text as described in http://vswebessentials.codeplex.com/wikipage?title=Features#SmartHtmlCompletionSource </summary>
        protected OptimizedPattern CreateRegexFromTypedText(string typedText)
        {
            if (typedText == lastText)
                return lastRegex!;

            StringBuilder escapedText = new StringBuilder();
            List<string> words = new List<string>();
            StringBuilder currentWord = new StringBuilder();
            char lastChar = '\0';
            int count = 0;
            foreach (char ch in typedText)
            {

                // A character extends the current word when it is a lowercase letter, a digit
                // right after a digit, or when more than three separators have already been seen;
                // only the first character can see lastChar as '\0' and get a leading .*.
                if (char.IsLetter(ch) && char.IsLower(ch) || char.IsDigit(ch) && char.IsDigit(lastChar) || count > 3)
                {
                    // word characters are not escaped
                    if (lastChar == 0)
                        escapedText.Append(".*");
                    escapedText.Append(Regex.Escape(ch.ToString()));
                    currentWord.Append(ch);
                }
                else
                {
                    // Any other character closes the current word (possibly empty) and starts a
                    // new one; in the regex it either skips ahead to a case-sensitive occurrence
                    // of itself or matches itself in place, ignoring case.
                    count++;
                    words.Add(currentWord.ToString());
                    currentWord.Clear();
                    currentWord.Append(ch); // / etc.
                    escapedText.Append("(.*(?-i:" + Regex.Escape(ch.ToString()) + ")|" + Regex.Escape(ch.ToString()) + ")");
                }
                if (Char.IsPunctuation(ch))
                {
                    escapedText.Append(".*"); // </TestView" 
                    words.Add(currentWord.ToString());
                    currentWord.Clear();
                }
                lastChar = ch;
            }
            this.lastText = typedText;

            // Example: "dT" gives ".*d(.*(?-i:T)|T)" with words ["d"]; the word still open at the
            // end is not added, and "dataTemplate" matches.
            return lastRegex = new OptimizedPattern(new Regex(escapedText.ToString(), RegexOptions.IgnoreCase), words.ToArray());
        }


        protected override MatchResult ComputeMatchResult(CompletionEntry entry, string typedText)
        {
            var oldMatcher = base.ComputeMatchResult(entry, typedText);
            try
            {
                // A non-null result, including an empty no-match one, ends the method; a null
                // result is logged without throwing.
                if (TryRoslynMatcher(entry, typedText) is Microsoft.WebTools.Languages.Shared.Editor.Completion.WebCompletionSet.MatchResult result)
                    return result;
                else new Exception("Roslyn completion PatternMatcher does not work").Log();
            }
            catch (Exception e)
            {
                new Exception("Roslyn completion PatternMatched has thrown an exception", e).Log();
            }
            // Base result is kept, with MatchesCase cleared, when it covers the whole typed text
            // or there is no entry.
            if (oldMatcher.MatchesPartially && oldMatcher.MatchLength == typedText.Length || entry is null)
            {
                oldMatcher.MatchesCase = false;
                return oldMatcher;
            }

            OptimizedPattern pm = CreateRegexFromTypedText(typedText);
            // A hit on display or insertion text counts as covering all of the typed text.
            if (pm.IsMatch(entry.DisplayText) || pm.IsMatch(entry.InsertionText))
            {
                return new MatchResult()
                {
                    MatchesPartially = true,
                    MatchLength = typedText.Length,
                    SelectionMatchPriority = entry.SelectionMatchPriority
                };
            }
            else
            {
                return default;
            }
        }
        protected MatchResult? TryRoslynMatcher(CompletionEntry entry, string typedText)
        {
            // Both texts get the same substitution; lengths are unchanged.
            var typedTextConverted = typedText.Replace('.', '_');
            var displayText = entry.DisplayText.Replace('.', '_');


            // Null tells ComputeMatchResult to fall back.
            if (completionHelperInstance is null || completionHelperGetMatcher is null)
            {
                return default;
            }
            var rpm = completionHelperGetMatcher.Invoke(completionHelperInstance, new object[] { typedTextConverted });

            var match = matcherGetMatches.Invoke(rpm, new object[] { displayText, true }).CastTo<IEnumerable>().OfType<object>().ToArray();
            // No match returns an empty, non-null MatchResult, so the regex fallback is skipped.
            if (match.Length == 0) return new MatchResult();

            var spans = ReflectionHelper.GetPropertyValue(match[0], "MatchedSpans") as IEnumerable<TextSpan>;

            // Example: DisplayText "DataContext" (11 chars) with first-match spans of 4 and 2
            // gives MatchLength 6 and priority -(1000 + 40 - 11) = -1029.
            return new MatchResult()
            {
                MatchesPartially = true,
                MatchLength = spans.Sum(p => p.Length),
                SelectionMatchPriority = -(1000 + spans.Max(p => p.Length) * 10 - entry.DisplayText.Length)
            };
        }
    }

    public class OptimizedPattern
    {
        public Regex Regex { get; }
        public string[] MustContainWords { get; }
        public int MinimalLength { get; }
        public OptimizedPattern(Regex regex, string[] mustContain)
        {
            Regex = regex;
            MustContainWords = mustContain;
            // Sum of word lengths; empty words add nothing.
            MinimalLength = mustContain.Sum(m => m.Length);
        }

        /// <summary>
        /// Regex match with optimize
        /// </summary>
        public bool IsMatch(string str)
        {
            // Too short a string, or a missing word (ordinal, ignoring case), is rejected before
            // the unanchored regex runs.
            if (str.Length < MinimalLength) return false;
            foreach (var word in MustContainWords)
            {
                if (str.IndexOf(word, 0, StringComparison.OrdinalIgnoreCase) < 0)
                    return false;
            }
            return Regex.IsMatch(str);
        }
    }
}
