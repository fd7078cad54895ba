// Stand-in for Visual Studio's HTML editor: the value list of the class attribute, the class names that the project's
// style sheets declare (read from the files each time the list is asked for).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;

namespace Microsoft.WebTools.Languages.Html.Editor.Completion
{
    public class CssClassNameCompletionProvider : IHtmlCompletionListProvider
    {
        private static readonly Regex ClassSelector = new Regex(@"\.(-?[_a-zA-Z][_a-zA-Z0-9-]*)", RegexOptions.CultureInvariant);
        private static readonly Regex Comment = new Regex(@"/\*.*?\*/", RegexOptions.Singleline | RegexOptions.CultureInvariant);
        private readonly Func<IEnumerable<string>> styleSheets;

        /// <param name="styleSheets">The paths of the project's .css files.</param>
        public CssClassNameCompletionProvider(Func<IEnumerable<string>> styleSheets)
        {
            this.styleSheets = styleSheets;
        }

        public string CompletionType => "Values";

        public IList<HtmlCompletion> GetEntries(HtmlCompletionContext context)
            => styleSheets().Where(File.Exists)
                .SelectMany(f => GetClassNames(File.ReadAllText(f)))
                .Distinct(StringComparer.Ordinal)
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                .Select(n => new HtmlCompletion(n, n, "", null, Html.HtmlIconAutomationText.ValueIconText, context.Session))
                .ToList();

        /// <summary>The class names in the selectors of a style sheet (not in declarations, at-rule preludes or comments).</summary>
        public static IEnumerable<string> GetClassNames(string css)
        {
            var text = Comment.Replace(css, " ");
            var prelude = new StringBuilder();
            foreach (var c in text)
            {
                if (c == '{')
                {
                    var selector = prelude.ToString().Trim();
                    if (!selector.StartsWith("@", StringComparison.Ordinal))
                    {
                        foreach (Match m in ClassSelector.Matches(selector))
                            yield return m.Groups[1].Value;
                    }
                    prelude.Clear();
                }
                else if (c == '}' || c == ';')
                    prelude.Clear();
                else
                    prelude.Append(c);
            }
        }
    }
}
