/*
 * Offers to turn an HTML `<input type="checkbox">` into a CheckBox control. CanApply recognizes
 * the element. GetSuggestion copies the element's attributes, turns checked, value and disabled
 * into the control properties Checked, CheckedValue and Enabled, and keeps the other attributes as
 * they are. Plain text that follows the input on the same line becomes the control's Text, and the
 * replaced span is widened to cover it. The inherited base class calls both methods and builds one
 * action for each available tag prefix.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.VisualStudio.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    #region Exported Suggested Action

    [Export(typeof(IDothtmlSuggestedActionProvider))]
    internal class CheckBoxSuggestionProvider : ControlReplacementActionProviderBase
    {
        #region construction

        [ImportingConstructor]
        public CheckBoxSuggestionProvider(IDothtmlCompletionContextProvider dothtmlCompletionContextProvider)
            : base(dothtmlCompletionContextProvider)
        { }

        #endregion construction

        /// <summary>
        /// The GUID is the same on every read, so all actions from this provider share one id.
        /// </summary>
        protected override Guid ActionId => new Guid("6B3F70BB-1C22-4649-9585-63B19DD6DAA5");

        protected override bool CanApply(ElementNode element)
        {
            if (element?.Attributes == null) return false;

            if (element.QualifiedName != "input") return false;

            // Trim tolerates spaces around the value, but the match is case-sensitive, so
            // type="Checkbox" is not offered.
            if (element.GetAttribute("type")?.Value?.Trim() == "checkbox") return true;

            return false;
        }

        protected override HtmlReplacementSuggestion GetSuggestion(ElementNode element, ITextBuffer textBuffer)
        {
            if (CanApply(element))
            {
                var attributes = element.Attributes.ToList();

                Dictionary<string, string> newElementAttributes = new Dictionary<string, string>();
                // The type attribute is dropped because the control already implies it.
                attributes.RemoveAll(a => a.Name == "type");
                var checkedAttribute = attributes.FirstOrDefault(a => a.Name == "checked");
                if (checkedAttribute != null)
                {
                    // An attribute reading "false" in any case stays in the leftover list and is
                    // copied verbatim instead of becoming Checked; any other value, including a
                    // bare `checked`, maps to Checked="true".
                    if (!checkedAttribute.Value.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                    {
                        newElementAttributes.Add("Checked", "true");
                        attributes.RemoveAll(a => a.Name == "checked");
                    }
                }

                var valueAttribute = attributes.FirstOrDefault(a => a.Name == "value");
                if (valueAttribute != null)
                {
                    // Only value becomes CheckedValue; it and the other mapped attributes are
                    // removed so they are not emitted twice.
                    newElementAttributes.Add("CheckedValue", valueAttribute.Value);
                    attributes.RemoveAll(a => a.Name == "value");
                }

                var disabledAttribute = attributes.FirstOrDefault(a => a.Name == "disabled");
                if (disabledAttribute != null)
                {
                    // Any disabled attribute, whatever its value, maps to Enabled="false".
                    newElementAttributes.Add("Enabled", "false");
                    attributes.RemoveAll(a => a.Name == "disabled");
                }


                #region Get Text

                // A default Span is empty, and an empty span makes HtmlReplacementAction replace
                // only the element's own range.
                Span inlineSpan = new Span();
                // mm, trochu nechutne, ale chci inline text, nic jineho mne nenapadlo
                ITextSnapshotLine line = textBuffer.CurrentSnapshot.GetLineFromPosition(element.Start);
                // This holds only when the element ends on the same line it starts on, since
                // element.End is then at most line.End.
                if (line.End.Position + 1 > element.End)
                {
                    // The offset works out to element.End minus the line start; for a line at 100
                    // of length 40 with the input ending at 125, it is 40 - (140 - 125) = 25, the
                    // index just after the input.
                    var offset = line.Length - (line.End.Position - element.End);
                    // This reads up to the next '<' and trims, so `<input type="checkbox" />
                    // Remember me</label>` yields "Remember me".
                    var inlineText = new string(line.GetText().Substring(offset).TakeWhile((e) => e != '<').ToArray()).Trim();
                    if (!string.IsNullOrEmpty(inlineText))
                    {
                        int tabCount = element.Start - line.Start.Position;
                        // The replacement span runs from the input's start to the line end, so it
                        // covers the input and its trailing label together and keeps anything
                        // before the input.
                        inlineSpan = Span.FromBounds(line.Start.Position + tabCount, line.End.Position);
                        newElementAttributes.Add("Text", inlineText);
                    }
                }

                #endregion

                // ReplacementSpan stays empty unless inline text was found.
                return new HtmlReplacementSuggestion
                {
                    NewElementAttributes = newElementAttributes,
                    NewElementName = "CheckBox",
                    Attributes = attributes,
                    ReplacementSpan = inlineSpan,
                    Element = element
                };
            }
            // Null means no suggestion; the base class then yields no actions.
            return null;
        }
    }

    #endregion Exported Suggested Action
}
