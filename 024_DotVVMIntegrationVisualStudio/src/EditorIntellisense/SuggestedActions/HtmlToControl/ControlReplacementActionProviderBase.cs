/*
 * Shared base for providers that replace one HTML element with a control. Subclasses supply
 * CanApply, GetSuggestion and ActionId. HasSuggestedActionsCore only runs the cheap CanApply
 * check. GetSuggestedActionsCore builds the suggestion once and yields a "dot" action every time.
 * It adds Bootstrap and BusinessPack variants only when the project's Roslyn compilation contains
 * a type with the new element's name in their namespace.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    public abstract class ControlReplacementActionProviderBase : DothtmlSuggestedActionProviderBase
    {
        /// <summary>
        /// Each namespace pairs with the prefix below it; for example,
        /// "DotVVM.Framework.Controls.Bootstrap.CheckBox" gates the "bs" action.
        /// </summary>
        protected const string BusinessPackNamespace = "DotVVM.BusinessPack.Controls";
        protected const string BootstrapNamespace = "DotVVM.Framework.Controls.Bootstrap";
        protected const string BusinessPackPrefix = "bp";
        protected const string BootstrapPrefix = "bs";

        protected abstract Guid ActionId { get; }

        protected abstract HtmlReplacementSuggestion GetSuggestion(ElementNode element, ITextBuffer textBuffer);

        protected abstract bool CanApply(ElementNode element);

        /// <summary>
        /// The same provider serves the compilation lookups and is handed to every action it
        /// creates.
        /// </summary>
        internal IDothtmlCompletionContextProvider DothtmlCompletionContextProvider { get; set; }

        [ImportingConstructor]
        protected ControlReplacementActionProviderBase(IDothtmlCompletionContextProvider dothtmlCompletionContextProvider)
        {
            this.DothtmlCompletionContextProvider = dothtmlCompletionContextProvider;
        }

        /// <summary>
        /// This returns false when no compilation is available yet, so the optional variants stay
        /// hidden.
        /// </summary>
        protected bool ProjectHasControlReference(ITextBuffer textBuffer, string typeName)
        {
            if(DothtmlCompletionContextProvider
                    .GetContext(textBuffer)
                    .RoslynProject.TryGetCompilation(out var compilation))
                return new Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.CompilationTypeFinder(compilation)?.FindSymbol(typeName) != null;
            return false;
        }
      
        /// <summary>
        /// This is a lazy iterator: GetSuggestion and the compilation lookups run only as the
        /// caller enumerates.
        /// </summary>
        protected override IEnumerable<ISuggestedAction> GetSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            var suggestion = GetSuggestion(element, textBuffer);
            if (suggestion != null)
            {
                // The "dot" prefix is offered unconditionally, before any reference check.
                yield return GetSuggestedAction(textView, textBuffer, element, attribute, caretPosition, suggestion, "dot");

                if (ProjectHasControlReference(textBuffer, $"{BootstrapNamespace}.{suggestion.NewElementName}"))
                {
                    yield return GetSuggestedAction(textView, textBuffer, element, attribute, caretPosition, suggestion, BootstrapPrefix);
                }

                if (ProjectHasControlReference(textBuffer, $"{BusinessPackNamespace}.{suggestion.NewElementName}"))
                {
                    yield return GetSuggestedAction(textView, textBuffer, element, attribute, caretPosition, suggestion, BusinessPackPrefix);
                }
            }
        }

        protected virtual HtmlReplacementAction GetSuggestedAction(ITextView textView, ITextBuffer textBuffer, ElementNode element, AttributeNode attribute, int caretPosition,
            HtmlReplacementSuggestion suggestion, string prefix)
        {
            // All prefix variants share ActionId and the suggestion, differing only in title and
            // prefix, e.g. "Turn to <bs:CheckBox>".
            return new HtmlReplacementAction(textView, textBuffer, element, attribute, caretPosition, $"Turn to <{prefix}:{suggestion.NewElementName}>", ActionId, suggestion, prefix, DothtmlCompletionContextProvider);
        }

        /// <summary>
        /// Only CanApply is checked here, without building a suggestion or touching the
        /// compilation.
        /// </summary>
        protected override bool HasSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            return CanApply(element);
        }
    }
}
