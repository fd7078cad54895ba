/*
 * Offers to turn `<input type="radio">` into a RadioButton control, either one element or the
 * whole group. GetSuggestion maps disabled, name and value to Enabled, GroupName and CheckedValue.
 * It sets the replacement span to the element's outer range. GetSuggestedActionsCore first yields
 * the base class's single-element actions. It then walks the whole document tree for radio inputs
 * with the same name and yields replace-all actions for "dot", then for bp and bs when the project
 * references them. All replace-all actions share the injected undo service.
 */
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.Web.Editor.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    #region Exported Suggested Action

    [Export(typeof(IDothtmlSuggestedActionProvider))]
    internal class RadioButtonSuggestionProvider : ControlReplacementActionProviderBase
    {
        #region construction

        /// <summary>
        /// The undo service is used only by the replace-all actions created here.
        /// </summary>
        private IUndoContextService undoService;
        
        [ImportingConstructor]
        public RadioButtonSuggestionProvider(IDothtmlCompletionContextProvider dothtmlCompletionContextProvider,
            IUndoContextService undoService)
            : base(dothtmlCompletionContextProvider)
        {
            this.undoService = undoService;
        }

        #endregion construction

        protected override Guid ActionId => new Guid("76F53490-AFF7-4D52-95B9-2447B08E02F8");

        protected override bool CanApply(ElementNode element)
        {
            if (element?.Attributes == null) return false;

            if (element.QualifiedName != "input") return false;

            // The value is trimmed but matched case-sensitively.
            if (element.GetAttribute("type")?.Value?.Trim() != "radio") return false;

            return true;
        }



        protected override IEnumerable<ISuggestedAction> GetSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            // The base actions come first, so single-element replacements precede the group
            // actions.
            var baseSuggestedActions = base.GetSuggestedActionsCore(textView, textBuffer, caretPosition, element, attribute, positionType);
            foreach (var baseAction in baseSuggestedActions)
            {
                yield return baseAction;
            }

            // The suggestion is non-null exactly when CanApply passes.
            var suggestion = GetSuggestion(element, textBuffer);
            if (suggestion != null)
            {

                // The search starts at the document root, so it covers the whole file, not only
                // the enclosing form.
                RootNode rootNode = element.Root;
                // Without a name attribute, groupname is null and every radio input in the
                // document matches.
                var groupname = element.GetAttribute("name")?.Value;
                var children = GetAllMatchingChildrenElements(rootNode, groupname);
                // Each collected element already passed the radio test, so every entry is
                // non-null. ToList fixes one list that all three actions share.
                var allSuggestions = children.Select(e => GetSuggestion(e, textBuffer)).ToList();

                yield return CreateReplaceAllAction(textView, textBuffer, element, attribute, caretPosition, "Turn all to <dot:RadioButton>", allSuggestions, "dot");

                // Unlike the base class, the BusinessPack variant is checked before Bootstrap
                // here.
                if (ProjectHasControlReference(textBuffer, $"{BusinessPackNamespace}.{suggestion.NewElementName}"))
                {
                    yield return CreateReplaceAllAction(textView, textBuffer, element, attribute, caretPosition, "Turn all to <bp:RadioButton>", allSuggestions, BusinessPackPrefix);
                }

                if (ProjectHasControlReference(textBuffer, $"{BootstrapNamespace}.{suggestion.NewElementName}"))
                {
                    yield return CreateReplaceAllAction(textView, textBuffer, element, attribute, caretPosition, "Turn all to <bs:RadioButton>", allSuggestions, BootstrapPrefix);
                }

            }

        }

        private HtmlReplaceAllAction CreateReplaceAllAction(ITextView textView, ITextBuffer textBuffer, ElementNode element, AttributeNode attribute,
            int caretPosition, string displayName, IEnumerable<HtmlReplacementSuggestion> allSuggestions, string prefix)
        {
            return new HtmlReplaceAllAction(textView, textBuffer, element, attribute, caretPosition, displayName, ActionId, allSuggestions, undoService, prefix);
        }

        /// <summary>
        /// Only nodes without children are tested; a node with children contributes what its
        /// descendants match. For root → form → inputs named g, g and h, with groupName "g", this
        /// returns the first two.
        /// </summary>
        private IEnumerable<ElementNode> GetAllMatchingChildrenElements(ElementNode element, string groupName)
        {
            if (element.Children?.Count <= 0)
            {
                if (element?.Attributes == null) return Enumerable.Empty<ElementNode>();

                if (element.QualifiedName != "input") return Enumerable.Empty<ElementNode>();

                if (element.GetAttribute("type")?.Value?.Trim() != "radio") return Enumerable.Empty<ElementNode>();
                if (groupName != null)
                {
                    // The name is compared exactly, without the trimming used for type.
                    if (element.GetAttribute("name")?.Value != groupName) return Enumerable.Empty<ElementNode>();
                }
                
                return new ElementNode[] { element };
            }

            // Matches are gathered depth-first, so they come out in document order.
            var matchingElements = new List<ElementNode>();
            foreach (var child in element.Children)
            {
                matchingElements.AddRange(GetAllMatchingChildrenElements(child, groupName));
            }
            return matchingElements;
        }

        protected override HtmlReplacementSuggestion GetSuggestion(ElementNode element, ITextBuffer textBuffer)
        {
            if (CanApply(element))
            {
                var attributes = element.Attributes.ToList();
                attributes.RemoveAll(a => a.Name == "type");

                var newElementAttributes = new Dictionary<string, string>();

                // Lookups read the element itself, while removals act on the copied list.
                var disabledAttribute = element.GetAttribute("disabled");
                if (disabledAttribute != null)
                {
                    newElementAttributes.Add("Enabled", "false");
                    // RemoveAll also drops duplicate attributes with the same name.
                    attributes.RemoveAll(a => a.Name == "disabled");
                }

                var nameAttribute = element.GetAttribute("name");
                if (nameAttribute != null)
                {
                    newElementAttributes.Add("GroupName", nameAttribute.Value);
                    attributes.RemoveAll(a => a.Name == "name");
                }

                var valueAttribute = element.GetAttribute("value");
                if (valueAttribute != null)
                {
                    newElementAttributes.Add("CheckedValue", valueAttribute.Value);
                    attributes.RemoveAll(a => a.Name == "value");
                }

                return new HtmlReplacementSuggestion
                {
                    NewElementAttributes = newElementAttributes,
                    NewElementName = "RadioButton",
                    Element = element,
                    ReplacementSpan = element.OuterRange.ToSpan(),
                    Attributes = attributes,
                };
            }

            // Null tells callers this element cannot be converted.
            return null;
        }
    }

    #endregion Exported Suggested Action
}
