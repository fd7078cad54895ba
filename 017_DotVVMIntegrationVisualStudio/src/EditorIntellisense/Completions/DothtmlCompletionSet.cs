/*
 * A completion set that adds fuzzy matching to the web completion set. ComputeMatchResult first
 * tries Roslyn's internal pattern matcher, reached through reflection. If that is unavailable or
 * throws, it logs the problem and uses the base result when it matches the whole typed text.
 * Otherwise it falls back to a regex built from the typed text by CreateRegexFromTypedText and
 * wrapped in OptimizedPattern. The reflected types and members are resolved once, in static
 * fields, and stay null when they cannot be found.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Shared.Editor.Completion;
using Microsoft.WebTools.Languages.Shared.Editor.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DotVVM.Framework.Utils;
using DotVVM.Integration.VisualStudio.Logging;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    public class DothtmlCompletionSet : WebCompletionSet
    {
        public DothtmlCompletionContext Context { get; private set; }

        public DothtmlCompletionSet(ITrackingSpan applicableTo, DothtmlCompletionContext context, IEnumerable<Completion> completions)
            : base("DothtmlCompletionSet",
                "DotVVM",
                applicableTo,
                completions,
                Enumerable.Empty<Completion>())
        {
            this.Context = context;
            // The HTML completion controller is looked up through the session of the first
            // CompletionEntry. With no such entry, CompletionController keeps whatever the base
            // constructor set.
            var entry = completions?.OfType<CompletionEntry>().FirstOrDefault();
            if (entry?.Session is ICompletionSession session)
            {
                CompletionController = ServiceManager.GetService<HtmlCompletionController>(session.TextView);
            }
        }

        /// <summary>
        /// Each reflection lookup yields null if the type or member is missing. TryRoslynMatcher
        /// checks the helper instance and the matcher getter before using them.
        /// </summary>
        private static System.Type patternMatcherType = typeof(Microsoft.CodeAnalysis.Workspace).Assembly.GetType("Microsoft.CodeAnalysis.PatternMatching.PatternMatcher");
        private static MethodInfo matcherGetMatches = patternMatcherType?.GetMethod("GetMatches", new[] { typeof(string), typeof(bool) });
        private static System.Type completionHelperType = System.Type.GetType("Microsoft.CodeAnalysis.Completion.CompletionHelper, Microsoft.CodeAnalysis.Features");
        private static MethodInfo completionHelperGetMatcher = completionHelperType?.GetMethod("GetEnUSPatternMatcher", BindingFlags.Instance | BindingFlags.NonPublic);
        private static object completionHelperInstance = completionHelperType != null ? ReflectionHelper.GetStaticField(completionHelperType, "CaseSensitiveInstance") : null;

        /// <summary>
        /// A one-entry cache: the same typed text is matched against every entry, so the pattern is
        /// built once per text.
        /// </summary>
        private string lastText;
        private OptimizedPattern lastRegex;

        protected OptimizedPattern CreateRegexFromTypedText(string typedText)
        {
            if (typedText == lastText)
            {
                return lastRegex;
            }
            var pattern = new StringBuilder();
            var mustContainWords = new List<string>();

            var mustContainWord = new StringBuilder();
            char last = '\0';
            int characters = 0;
            foreach (var c in typedText)
            {
                // Lowercase letters, a digit after a digit, and any character once more than three
                // breaks were seen are matched literally. Any other character starts a new word,
                // matched either after anything case-sensitively or right here in any case.
                // Example: "vM" gives ".*v(.*(?-i:M)|M)" with words ["v"]; the trailing "M" never
                // reaches the list.
                if (char.IsLetter(c) && char.IsLower(c) || char.IsDigit(c) && char.IsDigit(last) || characters > 3)
                {
                    if (last == '\0')
                        pattern.Append(".*");
                    pattern.Append(Regex.Escape(c.ToString()));
                    mustContainWord.Append(c);
                }
                else
                {
                    characters++;
                    mustContainWords.Add(mustContainWord.ToString());
                    mustContainWord.Clear();
                    mustContainWord.Append(c);
                    pattern.Append("(.*(?-i:" + Regex.Escape(c.ToString()) + ")|" + Regex.Escape(c.ToString()) + ")");
                }
                // Punctuation such as '.' closes the current word and lets any text follow.
                if (char.IsPunctuation(c))
                {
                    pattern.Append(".*");
                    mustContainWords.Add(mustContainWord.ToString());
                    mustContainWord.Clear();
                }
                last = c;
            }
            lastText = typedText;
            return lastRegex = new OptimizedPattern(new Regex(pattern.ToString(), RegexOptions.IgnoreCase), mustContainWords.ToArray());
        }
        protected override MatchResult ComputeMatchResult(CompletionEntry entry, string typedText)
        {
            // The base result is computed first but used only on the fallback paths.
            var result = base.ComputeMatchResult(entry, typedText);
            try
            {
                var roslynMatcher = TryRoslynMatcher(entry, typedText);
                // Null means the reflected helper is unavailable. A default result from Roslyn,
                // meaning no match, is returned as it is.
                if (!roslynMatcher.HasValue)
                {
                    new Exception("Roslyn completion PatternMatcher does not work").Log();
                }
                else
                {
                    return roslynMatcher.Value;
                }
              
            }
            catch (Exception e)
            {
                new Exception("Roslyn completion PatternMatched has thrown an exception", e).Log();
            }

            // If the base matcher covered the full typed text, or there is no entry, the base
            // result is kept with MatchesCase cleared.
            if (result.MatchesPartially && result.MatchLength == typedText.Length || entry == null)
            {
                result.MatchesCase = false;
                return result;
            }

            var customPattern = CreateRegexFromTypedText(typedText);

            if (customPattern.IsMatch(entry.DisplayText) || customPattern.IsMatch(entry.InsertionText))
            {
                return new MatchResult
                {
                    MatchesPartially = true,
                    MatchLength = typedText.Length,
                    SelectionMatchPriority = entry.SelectionMatchPriority
                };
            }
            // A default MatchResult means no match.
            return default;
        }

        protected MatchResult? TryRoslynMatcher(CompletionEntry entry, string typedText)
        {
            // the roslyn matcher can't match relatively simple expressions with dots. So we put underscores instead.
            var typedTextDashes = typedText.Replace('.', '_');
            var entryDashes = entry.DisplayText.Replace('.', '_');
            if (completionHelperInstance == null || completionHelperGetMatcher == null)
            {
                return null;
            }
            var matcher = completionHelperGetMatcher.Invoke(completionHelperInstance, new object[] { typedTextDashes });
            // Only the first match's MatchedSpans are used below.
            var matches = matcherGetMatches.Invoke(matcher, new object[] { entryDashes, true }).CastTo<IEnumerable>().OfType<object>().ToArray();
            if (matches.Length == 0)
            {
                return default(MatchResult);
            }
            var matchedSpans = ReflectionHelper.GetPropertyValue(matches[0], "MatchedSpans") as IEnumerable<TextSpan>;
            // Example: matched spans of 3 and 2 with DisplayText length 10 give MatchLength 5 and
            // priority -(1000 + 30 - 10) = -1020. A longer contiguous span makes it more negative,
            // and a longer display text makes it less so.
            return new MatchResult
            {
                MatchesPartially = true,
                MatchLength = matchedSpans.Sum(p => p.Length),
                SelectionMatchPriority = -(1000 + matchedSpans.Max(p => p.Length) * 10 - entry.DisplayText.Length)
            };
        }
    }
}
