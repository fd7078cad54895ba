/*
 * Offers a quick action that turns a textarea, or an input of a text-like type, into a TextBox
 * control. CanApply accepts nine input types: text, password, email, tel, url, date, time, color
 * and search. A missing type counts as text. GetSuggestion maps the type to a TextBoxType and
 * writes a Type attribute only for non-SingleLine kinds. It moves disabled, value and textarea
 * content into control properties and removes the HTML attributes it used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.Web.Editor.Text;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.EditorCommands.Progression;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class TextBoxSuggestionProvider : ControlReplacementActionProviderBase
    {
        [ImportingConstructor]
        public TextBoxSuggestionProvider(IDothtmlCompletionContextProvider dothtmlCompletionContextProvider) : base(dothtmlCompletionContextProvider)
        {
        }

        protected override Guid ActionId => new Guid("AF3CA9D2-A798-4ECE-B7A6-7DD057076DCD");

        protected override bool CanApply(ElementNode element)
        {
            // A null element or a null attribute collection rules the element out.
            if (element?.Attributes is null)
                return false;

            if (element.QualifiedName == "input")
            {
                // The value is trimmed but compared case-sensitively, so type="Text" is rejected.
                // A type attribute that is absent or has no value falls back to "text".
                var inputType = element.GetAttribute("type")?.Value?.Trim() ?? "text";

                if (inputType == "text")
                    return true;
                if (inputType == "password")
                    return true;
                if (inputType == "email")
                    return true;
                if (inputType == "tel")
                    return true;
                if (inputType == "url")
                    return true;
                if (inputType == "date")
                    return true;
                if (inputType == "time")
                    return true;
                if (inputType == "color")
                    return true;
                if (inputType == "search")
                    return true;

                return false;
            }
            else if (element.QualifiedName == "textarea")
            {
                return true;
            }

            return false;
        }

        protected override HtmlReplacementSuggestion GetSuggestion(ElementNode element, Microsoft.VisualStudio.Text.ITextBuffer textBuffer)
        {
            // CanApply is checked again so that a direct call on an unsupported element returns
            // null instead of a suggestion.
            if (!CanApply(element))
                return null;

            var attributes = element.Attributes.ToList();
            var newStuff = new Dictionary<string, string>();
            // SingleLine is the default, and it is the only kind left out of the Type attribute
            // below.
            TextBoxType textBoxType = TextBoxType.SingleLine;

            if (element.QualifiedName == "input")
            {
                // This chain mirrors CanApply's list of input types. Its final else returns null
                // for any type outside that list.
                var inputType = element.GetAttribute("type")?.Value?.Trim() ?? "text";

                if (inputType == "text")
                    textBoxType = TextBoxType.SingleLine;
                else if (inputType == "password")
                    textBoxType = TextBoxType.Password;
                else if (inputType == "email")
                    textBoxType = TextBoxType.Email;
                else if (inputType == "tel")
                    textBoxType = TextBoxType.Telephone;
                else if (inputType == "url")
                    textBoxType = TextBoxType.Url;
                else if (inputType == "date")
                    textBoxType = TextBoxType.Date;
                else if (inputType == "time")
                    textBoxType = TextBoxType.Time;
                else if (inputType == "color")
                    textBoxType = TextBoxType.Color;
                else if (inputType == "search")
                    textBoxType = TextBoxType.Search;
                else
                    return null;

                // The HTML type attribute is replaced by the control's Type property. It is
                // dropped even for "text", where no Type is written.
                attributes.RemoveAll(a => a.QualifiedName == "type");
            }
            else if (element.QualifiedName == "textarea")
            {
                textBoxType = TextBoxType.MultiLine;
                // The inner text is trimmed and becomes Text. For example, <textarea>  hi
                // </textarea> gives Text="hi".
                var text = element.TextProvider.GetText(((TreeNode)element).InnerRange).Trim();
                newStuff.Add("Text", text);
            }

            if (textBoxType != TextBoxType.SingleLine)
            {
                // The enum name is written as the value. For example, type="email" gives
                // Type="Email".
                newStuff.Add("Type", textBoxType.ToString());
            }

            var disabledAttribute = element.GetAttribute("disabled");
            if (disabledAttribute != null)
            {
                // Only a bare disabled or disabled="disabled" counts. With disabled="true", the
                // attribute is kept and no Enabled property is added.
                if (!disabledAttribute.HasValue() || disabledAttribute.Value == "disabled")
                {
                    newStuff.Add("Enabled", "false");
                    attributes.Remove(disabledAttribute);
                }
            }

            var valueAttribute = element.GetAttribute("value");
            if (valueAttribute != null)
            {
                // A textarea already has "Text" from its inner text, which is kept because
                // browsers ignore a value attribute on a textarea.
                if (!newStuff.ContainsKey("Text"))
                    newStuff.Add("Text", valueAttribute?.Value ?? "");
                // The value attribute is removed whenever it is present, including on a textarea,
                // where its content is not used.
                attributes.Remove(valueAttribute);
            }

            // All attributes not consumed above are copied as they are.
            return new HtmlReplacementSuggestion()
            {
                NewElementName = "TextBox",
                NewElementAttributes = newStuff,
                Element = element,
                Attributes = attributes
            };
        }
    }
}
