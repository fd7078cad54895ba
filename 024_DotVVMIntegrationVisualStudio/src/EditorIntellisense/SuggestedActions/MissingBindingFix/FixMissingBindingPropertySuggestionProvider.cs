/*
 * A MEF-exported provider that offers the generate-missing-property action at the caret.
 * HasSuggestedActions and GetSuggestedActions share one check, so they agree for the same inputs.
 * The returned sequence holds at most one action, and that action reuses the injected
 * FixMissingBindingPropertyService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Common.DotvvmPackage;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using IVsTextManager = Microsoft.VisualStudio.TextManager.Interop.IVsTextManager;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingBindingFix
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class FixMissingBindingPropertySuggestionProvider : IDothtmlSuggestedActionProvider
    {
        [ImportingConstructor]
        public FixMissingBindingPropertySuggestionProvider(FixMissingBindingPropertyService fixPropertyService, ILicenseFacade licenseFacade)
        {
            FixPropertyService = fixPropertyService;
            LicenseFacade = licenseFacade;
            
        }

        private FixMissingBindingPropertyService FixPropertyService { get; }

        private ILicenseFacade LicenseFacade { get; }

        /// <summary>
        /// A new Guid is built on each read, but always from the same text, so every action gets
        /// the same identifier.
        /// </summary>
        private Guid ActionId => new Guid("B156D558-85DA-4248-9E31-2518E5EC3A70");

        public bool HasSuggestedActions(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            return CanApply(textView, textBuffer, caretPosition, element, attribute, positionType);
        }

        private bool CanApply(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            // The service check runs first and the license check runs only if it passes; both must
            // be true.
            return FixPropertyService.CanApply(textView, textBuffer, caretPosition, element, attribute, positionType) && LicenseFacade.IsLicensed;
        }

        public IEnumerable<ISuggestedAction> GetSuggestedActions(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            // GetSuggestedActions is an iterator, so this check runs only when the caller
            // enumerates the result, not when the method is called.
            if (CanApply(textView, textBuffer, caretPosition, element, attribute, positionType))
            {
                yield return new FixMissingBindingPropertySuggestedAction(textView, textBuffer, element, attribute, caretPosition, "Generate missing property", ActionId, FixPropertyService);
            }
        }
    }
}
