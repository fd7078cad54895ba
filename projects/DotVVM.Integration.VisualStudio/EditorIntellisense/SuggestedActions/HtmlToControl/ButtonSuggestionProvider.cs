/*
 * Builds a suggestion for rewriting an HTML button-like element as a DotVVM Button control,
 * exported through MEF as a suggested-action provider. CanApply is a broad first filter, and
 * GetSuggestion runs it again and then also requires a trimmed type of "button" or "submit" before
 * mapping attributes. Attributes that have a Button counterpart go into a name-to-value dictionary
 * and are removed from a copied attribute list, and whatever remains in that list is carried over
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Text;

using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    [Export(typeof(DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure.IDothtmlSuggestedActionProvider))]
    public class ButtonSuggestionProvider : ControlReplacementActionProviderBase
    {
        [ImportingConstructor]
        public ButtonSuggestionProvider(
            IDothtmlCompletionContextProvider dothtmlCompletionContextProvider)
            : base(dothtmlCompletionContextProvider)
        {
        }

        protected override Guid ActionId => new Guid("92ECC475-24E7-43E5-B251-3C63CF21585F");

        /// <summary>
        /// Any input or button element passes whatever its type, as does any element whose type is
        /// exactly "button" or "submit"; an input of type "text" passes here and is turned down
        /// later in GetSuggestion.
        /// </summary>
        protected override bool CanApply(ElementNode element)
        {
            if (element.QualifiedName == "input" || element.QualifiedName == "button")
            {
                return true;
            }
            var typeAttribute = element.GetAttribute("type");
            if (typeAttribute != null)
            {
                if (typeAttribute.Value == "button" || typeAttribute.Value == "submit")
                {
                    return true;
                }
            }
            return false;

        }

        protected override HtmlReplacementSuggestion GetSuggestion(ElementNode element, ITextBuffer textBuffer)
        {
            if (CanApply(element))
            {
                // The value is trimmed, so type=" submit " counts as submit; a missing type
                // attribute gives null, and then no suggestion is made, even for a plain button
                // element.
                var buttonType = element.GetAttribute("type")?.Value?.Trim();
                if (buttonType == "button" || buttonType == "submit")
                {
                    // The removals below act on this copy, so they only decide which attributes
                    // are passed through as they are.
                    var tempAttributeList = element.Attributes.ToList();
                    var replaceAttributes = new Dictionary<string, string>();

                    tempAttributeList.RemoveAll(a => a.QualifiedName == "type");

                    if (buttonType == "submit")
                    {
                        replaceAttributes.Add("IsSubmitButton", "true");
                    }

                    // For example, <button type="submit" disabled>Save</button> yields
                    // IsSubmitButton=true, ButtonTagName=button, Enabled=false and content "Save",
                    // with no attributes left over.
                    if (element.QualifiedName == "button")
                    {
                        replaceAttributes.Add("ButtonTagName", element.QualifiedName);
                    }

                    var disabledAttribute = element.GetAttribute("disabled");
                    if (disabledAttribute != null)
                    {
                        replaceAttributes.Add("Enabled", "false");
                        tempAttributeList.Remove(disabledAttribute);
                    }

                    // For input button tags, the value attribute needs to be replaced by the
                    // useful Dotvvm Button Text attribute
                    var valueAttribute = element.GetAttribute("value");
                    if (valueAttribute != null)
                    {
                        replaceAttributes.Add("Text", valueAttribute.Value);
                        tempAttributeList.RemoveAll(a => a.Name == "value");
                    }

                    // For Button tags, the content between the tags is kept as the element content
                    var content = "";
                    if (element.QualifiedName == "button")
                    {
                        // An element without an end tag keeps empty content.
                        if (element.EndTag != null)
                            content = element.GetText(element.InnerRange);
                    }

                    return new HtmlReplacementSuggestion
                    {
                        NewElementName = "Button",
                        NewElementAttributes = replaceAttributes,
                        NewElementContent = content,
                        Attributes = tempAttributeList,
                        Element = element
                    };
                }
            }
            // Null is returned both when CanApply fails and when the type is neither "button" nor
            // "submit".
            return null;
        }
    }
}
