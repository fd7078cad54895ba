/*
 * Builds HtmlCompletion items with an empty description and the display text reused as the icon
 * automation text. The shortest constructor also inserts exactly what it displays.
 */
using System.Windows.Media;
using Microsoft.Html.Editor.Completion;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    public class SimpleDothtmlCompletion : HtmlCompletion
    {
        public SimpleDothtmlCompletion(string displayText, ICompletionSession session) : this(displayText, displayText, session) { }
        public SimpleDothtmlCompletion(string displayText, string completionText, ICompletionSession session) : base(displayText, completionText, string.Empty, null, displayText, session)
        { }

        public SimpleDothtmlCompletion(string displayText, string completionText, ImageSource glyph, ICompletionSession session, int charactersBeforeCaret = 0, bool retriggerIntellisense = false, int priority = 0)
            : base(displayText, completionText, string.Empty, glyph, displayText, charactersBeforeCaret, retriggerIntellisense, session)
        {
            // One priority drives both fields with opposite signs. DirectiveCompletionSource sorts
            // by descending SortingPriority, so priority 5 lists before 0.
            SelectionMatchPriority = -priority;
            SortingPriority = priority;
        }

        public bool CompleteParentheses { get; set; }
    }
}
