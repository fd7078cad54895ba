/*
 * Offers to replace an HTML checkbox input with a DotVVM CheckBox control. GetSuggestion checks
 * CanApply again, then moves checked, value and disabled into the CheckBox properties Checked,
 * CheckedValue and Enabled, and passes the other attributes through. It also reads the buffer's
 * current snapshot for label text written after the input on the same line. When such text is
 * found, it becomes the Text property and the suggestion carries a span that reaches to the end of
 * the line.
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
    class CheckBoxSuggestionProvider : ControlReplacementActionProviderBase
    {
        [ImportingConstructor]
        public CheckBoxSuggestionProvider(
            IDothtmlCompletionContextProvider dothtmlCompletionContextProvider)
            : base(dothtmlCompletionContextProvider)
        {
        }

        protected override Guid ActionId => new Guid("6B3F70BB-1C22-4649-9585-63B19DD6DAA5");


        /// <summary>
        /// Only an input element whose trimmed type is "checkbox" qualifies; a null element, or one
        /// without an attribute collection, is rejected instead of throwing.
        /// </summary>
        protected override bool CanApply(ElementNode element)
        {
            if (element?.Attributes == null)
            {
                return false;
            }

            if (element.QualifiedName != "input")
            {
                return false;
            }
            var typeAttribute = element.GetAttribute("type");
            if (typeAttribute?.Value?.Trim() == "checkbox")
            {
                return true;
            }
            return false;
        }

        protected override HtmlReplacementSuggestion GetSuggestion(ElementNode element, ITextBuffer textBuffer)
        {
            if (CanApply(element))
            {
                var tempAttributeList = element.Attributes.ToList();
                var replaceAttributes = new Dictionary<string, string>();

                tempAttributeList.RemoveAll(a => a.Name == "type");

                var checkedAttribute = tempAttributeList.FirstOrDefault(a => a.Name == "checked");
                // A checked attribute whose value is "false" in any casing is not translated and
                // stays among the copied attributes; any other value sets Checked to true.
                if (checkedAttribute != null && !checkedAttribute.Value.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                {
                    replaceAttributes.Add("Checked", "true");
                    tempAttributeList.RemoveAll(a => a.Name == "checked");
                }

                var valueAttribute = tempAttributeList.FirstOrDefault(a => a.Name == "value");
                if (valueAttribute != null)
                {
                    replaceAttributes.Add("CheckedValue", valueAttribute.Value);
                    tempAttributeList.RemoveAll(a => a.Name == "value");
                }

                if (tempAttributeList.FirstOrDefault(a => a.Name == "disabled") != null)
                {
                    replaceAttributes.Add("Enabled", "false");
                    tempAttributeList.RemoveAll(a => a.Name == "disabled");
                }

                // since the Text attribute can only be written between the checkbox element tags
                // we have to make sure there aren't missing anything inbetween
                var rangeToReplace = new Span();
                var tagLine = textBuffer.CurrentSnapshot.GetLineFromPosition(element.Start);
                // This block runs only when the element ends on the line it starts on, that is,
                // when element.End is at most the line's end position.
                if (tagLine.End.Position + 1 > element.End)
                {
                    // Gives the offset of the element's end within the line. Example: a line
                    // starts at 100 with text <input type="checkbox" /> Accept, the element spans
                    // 100 to 125, and the line ends at 132 with length 32; 32 - (132 - 125) = 25,
                    // Substring(25) gives " Accept", the text before any '<', trimmed, is
                    // "Accept", and the span becomes 100 to 132.
                    Int32 positionAfterFirstTag = tagLine.Length - (tagLine.End.Position - element.End);
                    String lineAfterFirstTag = tagLine.GetText().Substring(positionAfterFirstTag);
                    // Reading stops at the next '<', so markup after the label text is not taken
                    // into Text.
                    String textWithinCheckBoxElement = new string(lineAfterFirstTag.TakeWhile(e => e != '<').ToArray()).Trim();

                    if (!String.IsNullOrEmpty(textWithinCheckBoxElement))
                    {
                        // The replaced range starts where the input starts, so anything before it
                        // on the line is kept.
                        Int32 replacedTextStart = element.Start - tagLine.Start.Position;
                        // replacedTextStart is the element's offset within the line, so this span
                        // starts exactly at element.Start.
                        rangeToReplace = Span.FromBounds(tagLine.Start.Position + replacedTextStart, tagLine.End.Position);
                        replaceAttributes.Add("Text", textWithinCheckBoxElement);
                    }
                }

                // When no trailing text was found, ReplacementSpan keeps the default empty Span.
                return new HtmlReplacementSuggestion
                {
                    NewElementAttributes = replaceAttributes,
                    NewElementName = "CheckBox",
                    Attributes = tempAttributeList,
                    ReplacementSpan = rangeToReplace,
                    Element = element
                };
            }
            return null;
        }
    }
}
