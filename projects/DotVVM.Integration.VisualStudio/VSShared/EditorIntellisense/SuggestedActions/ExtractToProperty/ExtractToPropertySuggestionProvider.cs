/*
 * Registers, through MEF, a markup suggested action that offers to extract an attribute's literal
 * value into a bound viewmodel property. HasSuggestedActionsAsync and GetSuggestedActionsAsync run
 * the same check: the position must be on an attribute, the licence must be active, and
 * ExtractToPropertyService.CanApplyAsync must agree. When the check passes, a single
 * ExtractToPropertySuggestedAction wrapping the context and the service is returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Tree.Utility;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.ExtractToProperty
{
    [Name("Extract bindable attribute to viewmodel property")]
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    internal class ExtractToPropertySuggestionProvider : IDothtmlSuggestedActionProvider
    {
        public ExtractToPropertyService ExtractToPropertyService { get; }
        public ILicenseFacade LicenseFacade { get; }

        [ImportingConstructor]
        public ExtractToPropertySuggestionProvider(ExtractToPropertyService extractToPropertyService, ILicenseFacade licenseFacade)
        {
            ExtractToPropertyService = extractToPropertyService;
            LicenseFacade = licenseFacade;
        }

        public Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            return CanApplyAsync(suggestedActionContext);
        }

        private async Task<bool> CanApplyAsync(SuggestedActionContext suggestedActionContext)
        {
            // The cheap position and licence checks come first, so the asynchronous service lookup
            // runs only when both pass.
            return suggestedActionContext.PositionType == HtmlPositionType.Attribute
                   && LicenseFacade.IsLicensed
                   && await ExtractToPropertyService.CanApplyAsync(suggestedActionContext.TextBuffer, suggestedActionContext.Element, suggestedActionContext.Attribute);
        }

        public async Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            if (await CanApplyAsync(suggestedActionContext))
            {
                return new[]
                {
                    new ExtractToPropertySuggestedAction(suggestedActionContext, ExtractToPropertyService, "Add binding to viewmodel", ActionId)
                };
            }

            // An empty array, not null, signals that no action applies.
            return new ExtractToPropertySuggestedAction[] { };
        }

        /// <summary>
        /// A new Guid is built on each access, but always with the same value, so the action keeps
        /// one identity.
        /// </summary>
        public Guid ActionId => new Guid("571F5703-9B83-4A78-88C0-FDC0D3692DC1");
    }
}
