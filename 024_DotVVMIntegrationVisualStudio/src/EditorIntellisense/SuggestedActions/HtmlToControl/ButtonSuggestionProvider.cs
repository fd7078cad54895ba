/*
 * Offers a quick action that replaces an HTML input or button element with a DotVVM Button
 * control. CanApply is a broad first filter on the tag name or type attribute, and GetSuggestion
 * narrows that filter and builds an HtmlReplacementSuggestion for the base class to apply. The
 * suggestion keeps two collections: new control properties go into a string dictionary, and the
 * HTML attributes to carry over go into a separate list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class ButtonSuggestionProvider : ControlReplacementActionProviderBase
    {
        [ImportingConstructor]
        public ButtonSuggestionProvider(IDothtmlCompletionContextProvider dothtmlCompletionContextProvider) : base(dothtmlCompletionContextProvider)
        {
        }

        protected override Guid ActionId { get { return new Guid("92ECC475-24E7-43E5-B251-3C63CF21585F"); } }

        /// <summary>
        /// Returns true for any input or button tag whatever its type, or for any other element
        /// whose type attribute is exactly button or submit; here the value is compared without
        /// trimming.
        /// </summary>
        protected override bool CanApply(ElementNode element)
        {
            var isButton = element.QualifiedName == "input" || element.QualifiedName == "button";
            if (isButton)
            {
                return true;
            }
            var type = element.GetAttribute("type");
            if (type != null)
            {
                if (type.Value == "button" || type.Value == "submit")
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
                // A suggestion is built only when the trimmed type is button or submit. A button
                // tag with no type attribute, or an input of type text, passes CanApply but still
                // ends with null.
                var htmlElementType = element.GetAttribute("type")?.Value?.Trim();
                var isButton = htmlElementType == "button" || htmlElementType == "submit";
                if (isButton)
                {
                    var newAttributes = element.Attributes.ToList();
                    var dictionary = new Dictionary<string, string>();
                    // IsSubmitButton carries the meaning of the type attribute, so type is dropped
                    // from the kept attributes in every case.
                    newAttributes.RemoveAll(a => a.QualifiedName == "type");
                    if (htmlElementType == "submit")
                    {
                        dictionary.Add("IsSubmitButton", "true");
                    }
                    // Only button tags record ButtonTagName; input tags add no entry for it.
                    if (element.QualifiedName == "button")
                    {
                        dictionary.Add("ButtonTagName", element.QualifiedName);
                    }
                    // The disabled attribute counts by its presence alone, so even disabled=""
                    // becomes Enabled=false.
                    var disabledAttribute = element.GetAttribute("disabled");
                    if (disabledAttribute != null)
                    {
                        dictionary.Add("Enabled", "false");
                        newAttributes.Remove(disabledAttribute);
                    }
                    // The value becomes the Text property, so value="Save" gives Text=Save, and
                    // every attribute named value is removed from the kept list.
                    var valueAttribute = element.GetAttribute("value");
                    if (valueAttribute!=null)
                    {
                        dictionary.Add("Text", valueAttribute.Value);
                        newAttributes.RemoveAll(a=>a.Name =="value");
                    }
                    var content = "";
                    //only button can have content
                    if (element.QualifiedName == "button" && element.EndTag != null)
                    {
                        content = element.GetText(element.InnerRange);
                    }

                    return new HtmlReplacementSuggestion
                    {
                        NewElementName = "Button",
                        NewElementAttributes = dictionary,
                        NewElementContent = content,
                        Attributes = newAttributes,
                        Element = element
                    };
                }
            }
            return null;
        }
    }
}
