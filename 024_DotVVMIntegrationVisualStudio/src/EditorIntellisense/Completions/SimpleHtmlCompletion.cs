/*
 * Builds HtmlCompletion items with their own description and insertion text. Every item uses the
 * HTML attribute icon automation text, and the caret offset and retrigger flag are passed through.
 */
using System.Windows.Media;
using Microsoft.Html.Editor.Completion;
using Microsoft.Html.Editor.Completion.Html;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    public class SimpleHtmlCompletion : HtmlCompletion
    {
        public SimpleHtmlCompletion(string displayText, string description, string insertion, ImageSource glyph, ICompletionSession session, int charactersBeforeCaret = 0, bool retriggerIntellisense = false)
                                : base(displayText, insertion, description, glyph, HtmlIconAutomationText.AttributeIconText, charactersBeforeCaret, retriggerIntellisense, session)
        { }
    }
}
