/*
 * Offers to turn <input type="radio"> elements into RadioButton controls. GetSuggestion maps the
 * HTML attributes onto control properties. On top of the base class's single-element actions, the
 * provider adds "Turn all" actions that convert every radio input of the same group in the
 * document at once. The imported undo service is handed to those replace-all actions. The class is
 * exported through MEF as an IDothtmlSuggestedActionProvider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Shared.Editor.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    internal class RadioButtonSuggestionProvider : ControlReplacementActionProviderBase
    {
        /// <summary>
        /// Given to each HtmlReplaceAllAction this provider creates.
        /// </summary>
        private IUndoContextService undoService;

        [ImportingConstructor]
        public RadioButtonSuggestionProvider(IDothtmlCompletionContextProvider dothtmlCompletionContextProvider, IUndoContextService undoService)
            : base(dothtmlCompletionContextProvider)
        {
            this.undoService = undoService;
        }

        protected override Guid ActionId => new Guid("76F53490-AFF7-4D52-95B9-2447B08E02F8");

        /// <summary>
        /// The type value is trimmed before comparison, so type=" radio " qualifies. An element
        /// with a null attribute collection never qualifies.
        /// </summary>
        protected override bool CanApply(ElementNode element)
        {
            if (element?.Attributes == null) return false;
            if (element.QualifiedName != "input") return false;
            if (element.GetAttribute("type")?.Value?.Trim() != "radio") return false;

            return true;
        }

        public override async Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            // The base class's single-element actions come first in the list.
            var resultActions = (await base.GetSuggestedActionsAsync(suggestedActionContext)).ToList();
            // The suggestion is recomputed here to decide whether the element qualifies and to get
            // the control name for the project lookups.
            var suggestion = GetSuggestion(suggestedActionContext.Element, suggestedActionContext.TextBuffer);

            if (suggestion != null)
            {
                var root = suggestedActionContext.Element.Root;

                // Without a name attribute the group is null, and every radio input in the
                // document is collected.
                var groupName = suggestedActionContext.Element.GetAttribute("name")?.Value;
                // The search starts at the document root, so the element under the caret is among
                // the matches too.
                var matchingNodes = GetAllMatchingChildrenElements(root, groupName);
                var allSuggestions = matchingNodes.Select(e => GetSuggestion(e, suggestedActionContext.TextBuffer)).ToList();

                resultActions.Add(CreateReplaceAllAction(suggestedActionContext, "Turn all to <dot:RadioButton>", allSuggestions, "dot"));

                // These replace-all actions look only in the first Bootstrap namespace, not the
                // Bootstrap 4 one, and list bp before bs.
                if (await ProjectHasControlReferenceAsync(suggestedActionContext.TextBuffer, BusinessPackNamespace + "." + suggestion.NewElementName))
                {
                    resultActions.Add(CreateReplaceAllAction(suggestedActionContext, "Turn all to <bp:RadioButton>", allSuggestions, BusinessPackPrefix));
                }
                if (await ProjectHasControlReferenceAsync(suggestedActionContext.TextBuffer, BootstrapNamespace + "." + suggestion.NewElementName))
                {
                    resultActions.Add(CreateReplaceAllAction(suggestedActionContext, "Turn all to <bs:RadioButton>", allSuggestions, BootstrapPrefix));
                }
            }

            return resultActions;
        }

        /// <summary>
        /// Creates replace all action.
        /// </summary>
        /// <param name="suggestedActionContext">The suggested action context.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="allSuggestions">All suggestions.</param>
        /// <param name="prefix">The prefix.</param>
        /// <returns></returns>
        private HtmlReplaceAllAction CreateReplaceAllAction(SuggestedActionContext suggestedActionContext, string displayName,
            IEnumerable<HtmlReplacementSuggestion> allSuggestions, string prefix)
        {
            return new HtmlReplaceAllAction(suggestedActionContext, displayName, ActionId, allSuggestions, undoService, prefix);
        }

        /// <summary>
        /// Walks the tree depth-first and returns matching leaf elements in document order. An
        /// element with children is never a candidate itself; only its descendants are searched.
        /// </summary>
        private IEnumerable<ElementNode> GetAllMatchingChildrenElements(ElementNode element, string groupName)
        {
            //Element last element, return if matches
            if (element.Children?.Count <= 0)
            {
                if (element?.Attributes == null) return Enumerable.Empty<ElementNode>();
                if (element.QualifiedName != "input") return Enumerable.Empty<ElementNode>();
                if (element.GetAttribute("type")?.Value?.Trim() != "radio") return Enumerable.Empty<ElementNode>();

                // A null group name skips the name check, so any radio input matches.
                if (groupName != null)
                {
                    if (element.GetAttribute("name")?.Value != groupName) return Enumerable.Empty<ElementNode>();
                }
                return new[] { element };
            }
            else
            {
                var result = new List<ElementNode>();

                foreach (var child in element.Children)
                {
                    result.AddRange(GetAllMatchingChildrenElements(child, groupName));
                }

                return result;
            }
        }

        protected override HtmlReplacementSuggestion GetSuggestion(ElementNode element, ITextBuffer textBuffer)
        {
            if (CanApply(element))
            {
                var attributes = element.Attributes.ToList();
                // type is dropped because the RadioButton control already implies it.
                attributes.RemoveAll(a => a.Name == "type");

                var additionalAttributes = new Dictionary<string, string>();

                // disabled becomes Enabled="false" whatever its value, since only the attribute's
                // presence is tested.
                if (element.GetAttribute("disabled") != null)
                {
                    additionalAttributes.Add("Enabled", "false");
                    attributes.RemoveAll(a => a.Name == "disabled");
                }

                // name moves to GroupName and value moves to CheckedValue. For example,
                // name="color" value="red" yields GroupName="color" and CheckedValue="red". Each
                // original is removed so it is not written twice.
                var nameAttr = element.GetAttribute("name");

                if (nameAttr != null)
                {
                    additionalAttributes.Add("GroupName", nameAttr.Value);
                    attributes.RemoveAll(a => a.Name == "name");
                }

                var valueAttr = element.GetAttribute("value");

                if (valueAttr != null)
                {
                    additionalAttributes.Add("CheckedValue", valueAttr.Value);
                    attributes.RemoveAll(a => a.Name == "value");
                }

                // ReplacementSpan is the element's outer range. NewElementContent stays null, so
                // ToFullString emits a self-closing tag.
                return new HtmlReplacementSuggestion
                {
                    NewElementAttributes = additionalAttributes,
                    NewElementName = "RadioButton",
                    Element = element,
                    ReplacementSpan = element.OuterRange.ToSpan(),
                    Attributes = attributes
                };
            }

            return null;
        }
    }
}
