/*
 * Plugs the extract-to-property action into the suggested-action pipeline. The base class supplies
 * the text view, the buffer, the caret and the HTML element and attribute under it. This provider
 * answers whether the action applies and, if it does, yields one ExtractToPropertySuggestedAction
 * built on the shared service. The availability query and the action list both run the same gate,
 * so the light bulb and its contents agree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.DotvvmWizard;
using DotVVM.Integration.VisualStudio.DotvvmWizard.ExtensionMethods.VisualStudio;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.Markup.ControlResolver;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.AstAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Plumbing;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.Infrastructure;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.ChangePropertyValue;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.VSShared.Suggestions;
using DotVVM.Integration.VisualStudio.WizardDialog.ExtensionMethods;
using Microsoft.CodeAnalysis;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Task = DotVVM.Integration.VisualStudio.DotvvmWizard.ExtensionMethods.Utils.SingleThread.Task;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.ExtractToProperty
{
    /// <summary>
    /// Registered through MEF as an IDothtmlSuggestedActionProvider, so any host that imports that
    /// interface picks it up.
    /// </summary>
    [Name("Extract bindable attribute to viewmodel property")]
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    internal class ExtractToPropertySuggestionProvider : DothtmlSuggestedActionProviderBase
    {
        private static ElementNode lastElement;
        private static AttributeNode lastAttribute;
        public ExtractToPropertyService ExtractToPropertyService { get; }
        public ILicenseFacade LicenseFacade { get; }

        /// <summary>
        /// Expression-bodied, so each read builds a new Guid, always with the same value; every
        /// created suggestion receives it.
        /// </summary>
        public Guid ActionId => new Guid("571F5703-9B83-4A78-88C0-FDC0D3692DC1");

        [ImportingConstructor]
        public ExtractToPropertySuggestionProvider(ExtractToPropertyService extractToPropertyService, ILicenseFacade licenseFacade)
        {
            ExtractToPropertyService = extractToPropertyService;
            LicenseFacade = licenseFacade;
        }

        /// <summary>
        /// The position and license checks come first and short-circuit. The costlier tree and
        /// symbol analysis in the service therefore runs only when the caret is on an attribute
        /// name and IsLicensed is true.
        /// </summary>
        private bool CanApply(ITextBuffer textBuffer, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            return positionType == HtmlPositionType.AttributeName && LicenseFacade.IsLicensed && ExtractToPropertyService.CanApply(textBuffer, element, attribute);
        }

        protected override bool HasSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            return CanApply(textBuffer, element, attribute, positionType);
        }

        protected override IEnumerable<ISuggestedAction> GetSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            // The gate is checked again on every call, so at most one action is yielded, and none
            // when the state no longer qualifies.
            if (CanApply(textBuffer, element, attribute, positionType))
            {
                // The action receives the service, view, buffer, element, attribute, caret
                // position and ActionId, and its title is fixed text.
                yield return new ExtractToPropertySuggestedAction(ExtractToPropertyService, textView, textBuffer, element, attribute, caretPosition, $"Add binding to viewmodel", ActionId);
            }
        }
    }
}
