/*
 * Shared base for suggested actions that replace a plain HTML element with a DotVVM control. A
 * derived provider decides whether an element qualifies (CanApply) and describes the replacement
 * as an HtmlReplacementSuggestion (GetSuggestion). The base turns that suggestion into one action
 * per tag prefix. The built-in "dot" prefix is always offered. The "bs" and "bp" prefixes are
 * offered only when the project's Roslyn compilation contains a type with the control's name in a
 * Bootstrap or Business Pack namespace. The completion context provider imported through MEF is
 * passed on to every action created, which later use it to reach the project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    public abstract class ControlReplacementActionProviderBase : IDothtmlSuggestedActionProvider
    {
        /// <summary>
        /// Joined with a control name to form a full type name for ProjectHasControlReferenceAsync.
        /// For example, BusinessPackNamespace + ".RadioButton" gives
        /// "DotVVM.BusinessPack.Controls.RadioButton".
        /// </summary>
        protected const string BusinessPackNamespace = "DotVVM.BusinessPack.Controls";
        protected const string BootstrapNamespace = "DotVVM.Framework.Controls.Bootstrap";
        protected const string Bootstrap4Namespace = "DotVVM.Framework.Controls.Bootstrap4";

        /// <summary>
        /// Tag prefixes written before the control name in the new markup, as in
        /// &lt;bp:RadioButton&gt; or &lt;bs:RadioButton&gt;.
        /// </summary>
        protected const string BusinessPackPrefix = "bp";
        protected const string BootstrapPrefix = "bs";

        /// <summary>
        /// Gets the suggested action identifier.
        /// </summary>
        protected abstract Guid ActionId { get; }
        /// <summary>
        /// Gets the HTML replacement suggestion.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        protected abstract HtmlReplacementSuggestion GetSuggestion(ElementNode element, ITextBuffer textBuffer);

        /// <summary>
        /// Checks whether action can be applied to element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        protected abstract bool CanApply(ElementNode element);

        /// <summary>
        /// Gets or sets the dothtml completion context provider.
        /// </summary>
        /// <value>
        /// The dothtml completion context provider.
        /// </value>
        internal IDothtmlCompletionContextProvider DothtmlCompletionContextProvider { get; set; }

        [ImportingConstructor]
        protected ControlReplacementActionProviderBase(IDothtmlCompletionContextProvider dothtmlCompletionContextProvider)
        {
            this.DothtmlCompletionContextProvider = dothtmlCompletionContextProvider;
        }

        /// <summary>
        /// Reports whether the project behind the buffer can resolve a type with the given full
        /// name. It uses only a compilation Roslyn already holds. When TryGetCompilation fails, the
        /// answer is false, so the Bootstrap and Business Pack actions are left out instead of
        /// waiting for a compilation.
        /// </summary>
        protected async Task<bool> ProjectHasControlReferenceAsync(ITextBuffer textBuffer, string typeName)
        {
            var context = await DothtmlCompletionContextProvider.GetContextAsync(textBuffer);
            if (context.RoslynProject.TryGetCompilation(out var rCompilation))
            {
                var compilation = new CompilationTypeFinder(rCompilation);
                return compilation?.FindSymbol(typeName) != null;
            }

            return false;
        }

        /// <summary>
        /// Builds the actions shown in the light bulb, in this order: "dot", then "bs", then "bp".
        /// A null suggestion yields an empty list.
        /// </summary>
        public virtual async Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            var suggestion = GetSuggestion(suggestedActionContext.Element, suggestedActionContext.TextBuffer);
            var result = new List<ISuggestedAction>();

            if (suggestion != null)
            {
                result.Add(GetSuggestedAction(suggestedActionContext, suggestion, "dot"));

                var hasBootstrapReference = await ProjectHasControlReferenceAsync(suggestedActionContext.TextBuffer, BootstrapNamespace + "." + suggestion.NewElementName);
                if (!hasBootstrapReference)
                {
                    // Bootstrap 4 is looked up only when the first Bootstrap namespace has no
                    // match. A match in either namespace yields the same single "bs" action.
                    hasBootstrapReference = await ProjectHasControlReferenceAsync(suggestedActionContext.TextBuffer, Bootstrap4Namespace + "." + suggestion.NewElementName);
                }
                if (hasBootstrapReference)
                {
                    result.Add(GetSuggestedAction(suggestedActionContext, suggestion, BootstrapPrefix));
                }


                // Business Pack is checked independently of Bootstrap, so one element can get all
                // three actions.
                if (await ProjectHasControlReferenceAsync(suggestedActionContext.TextBuffer, BusinessPackNamespace + "." + suggestion.NewElementName))
                {
                    result.Add(GetSuggestedAction(suggestedActionContext, suggestion, BusinessPackPrefix));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the actual suggested action.
        /// </summary>
        /// <param name="suggestedActionContext">The suggested action context.</param>
        /// <param name="suggestion">The suggestion.</param>
        /// <param name="prefix">The prefix.</param>
        /// <returns></returns>
        protected virtual HtmlReplacementAction GetSuggestedAction(SuggestedActionContext suggestedActionContext, HtmlReplacementSuggestion suggestion, string prefix)
        {
            // The display name shows the prefix and control name, e.g. "Turn to <bs:RadioButton>".
            // The same prefix is passed to the action, so it writes the tag it advertises.
            return new HtmlReplacementAction(suggestedActionContext, $"Turn to <{prefix}:{suggestion.NewElementName}>", ActionId, suggestion, prefix, DothtmlCompletionContextProvider);
        }

        /// <summary>
        /// Only the synchronous CanApply check runs here. The project lookups are deferred to
        /// GetSuggestedActionsAsync.
        /// </summary>
        public Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            return Task.FromResult(CanApply(suggestedActionContext.Element));
        }
    }
}
