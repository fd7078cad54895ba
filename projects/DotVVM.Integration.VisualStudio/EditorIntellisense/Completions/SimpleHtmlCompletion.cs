/*
 * Builds web-editor HTML completion entries from display text, description, insertion text and
 * glyph, always labeled with the attribute icon's automation text.
 */
using System.Windows.Media;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Html;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    public class SimpleHtmlCompletion : HtmlCompletion
    {
        /// <summary>
        /// Description and insertion swap places when passed to the base constructor; the remaining
        /// arguments pass straight through.
        /// </summary>
        public SimpleHtmlCompletion(string displayText, string description, string insertion, ImageSource glyph, ICompletionSession session, 
                                    int charactersBeforeCaret = 0, bool retriggerIntellisense = false)
            : base(displayText, insertion, description, glyph, HtmlIconAutomationText.AttributeIconText, charactersBeforeCaret, retriggerIntellisense, session)
        {
        }
    }
}
