/*
 * Suggests replacing an HTML input of a text-like type, or a textarea, with a DotVVM TextBox
 * element. CanApply filters the candidate elements. GetSuggestion runs that check again, maps the
 * input type to a TextBoxType, and turns the disabled and value attributes into TextBox
 * properties. It returns the new element name, the new properties and the remaining attributes to
 * copy in an HtmlReplacementSuggestion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.Caching;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class TextBoxSuggestionProvider : ControlReplacementActionProviderBase
    {
        [ImportingConstructor]
        public TextBoxSuggestionProvider(IDothtmlCompletionContextProvider dothtmlCompletionContextProvider) :
            base(dothtmlCompletionContextProvider)
        {
        }

        protected override Guid ActionId => new Guid("AF3CA9D2-A798-4ECE-B7A6-7DD057076DCD");

        /// <summary>
        /// Accepts only input and textarea elements. A null element or a null attribute collection
        /// gives false.
        /// </summary>
        protected override bool CanApply(ElementNode element)
        {
            if (element?.Attributes == null)
                return false;

            if (element.QualifiedName == "input")
            {
                // A missing type attribute or a valueless one defaults to "text". The value is
                // trimmed but compared case-sensitively, so type="TEXT" is rejected.
                string typeAttribute = element.GetAttribute("type")?.Value?.Trim() ?? "text";

                return typeAttribute == "text" ||
                       typeAttribute == "password" ||
                       typeAttribute == "email" ||
                       typeAttribute == "tel" ||
                       typeAttribute == "url" ||
                       typeAttribute == "date" ||
                       typeAttribute == "time" ||
                       typeAttribute == "color" ||
                       typeAttribute == "search";
            }

            if (element.QualifiedName == "textarea")
                return true;

            return false;
        }

        protected override HtmlReplacementSuggestion GetSuggestion(ElementNode element, ITextBuffer textBuffer)
        {
            if (CanApply(element))
            {
                var attributesToBeCopied = element.Attributes.ToList();
                var newAttributes = new Dictionary<string, string>();
                TextBoxType textboxType = TextBoxType.Normal;

                // This ladder lists the same types as CanApply, so the final return null is
                // reached only if the two lists differ.
                if (element.QualifiedName == "input")
                {
                    string typeAttribute = element.GetAttribute("type")?.Value?.Trim() ?? "text";

                    if (typeAttribute == "text") textboxType = TextBoxType.Normal;
                    else if (typeAttribute == "password") textboxType = TextBoxType.Password;
                    else if (typeAttribute == "email") textboxType = TextBoxType.Email;
                    else if (typeAttribute == "tel") textboxType = TextBoxType.Telephone;
                    else if (typeAttribute == "url") textboxType = TextBoxType.Url;
                    else if (typeAttribute == "date") textboxType = TextBoxType.Date;
                    else if (typeAttribute == "time") textboxType = TextBoxType.Time;
                    else if (typeAttribute == "color") textboxType = TextBoxType.Color;
                    else if (typeAttribute == "search") textboxType = TextBoxType.Search;
                    else return null;

                    // The type attribute is dropped because its meaning moves into the Type
                    // property.
                    attributesToBeCopied.RemoveAll(a => a.QualifiedName == "type");
                }
                else if (element.QualifiedName == "textarea")
                {
                    textboxType = TextBoxType.MultiLine;

                    // The inner text is trimmed and becomes Text, so "<textarea> hi </textarea>"
                    // gives Text="hi".
                    string text = element.TextProvider.GetTextSafe(element.InnerRange.Start, element.InnerRange.Length).Trim();
                    newAttributes.Add("Text", text);
                }

                // Normal adds no Type property, so a plain text input becomes a TextBox with no
                // Type attribute at all.
                if (textboxType != TextBoxType.Normal)
                    newAttributes.Add("Type", textboxType.ToString());

                var disabledAttribute = element.GetAttribute("disabled");
                if (disabledAttribute != null)
                {
                    // A bare disabled attribute or disabled="disabled" becomes Enabled="false" and
                    // is not copied. Any other value, such as disabled="true", stays in the copied
                    // attributes unchanged.
                    if (!disabledAttribute.HasValue() || disabledAttribute.Value == "disabled")
                    {
                        newAttributes.Add("Enabled", "false");
                        attributesToBeCopied.Remove(disabledAttribute);
                    }
                }

                var valueAttribute = element.GetAttribute("value");
                if (valueAttribute != null)
                {
                    // A valueless value attribute gives an empty Text. A textarea already has
                    // "Text" from its inner text, which is kept because browsers ignore a value
                    // attribute on a textarea.
                    if (!newAttributes.ContainsKey("Text"))
                        newAttributes.Add("Text", valueAttribute?.Value ?? "");
                    // The value attribute is removed in both cases, so it never appears alongside
                    // Text.
                    attributesToBeCopied.Remove(valueAttribute);
                }

                // Attributes still in the list are copied as they are, next to the new properties.
                return new HtmlReplacementSuggestion()
                {
                    NewElementName = "TextBox",
                    NewElementAttributes = newAttributes,
                    Element = element,
                    Attributes = attributesToBeCopied
                };
            }

            return null;
        }
    }
}
