/*
 * Exposes the missing-property fix to the dothtml suggested-action infrastructure through a MEF
 * export. HasSuggestedActionsAsync and GetSuggestedActionsAsync both go through CanApplyAsync,
 * which asks the shared FixMissingBindingPropertyService and then the license facade. The service
 * supplies the action's description, and it performs the edit when the single returned action is
 * invoked.
 */
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingBindingFix
{
    /// <summary>
    /// Provides code actions for dealing with missing binding properties.
    /// </summary>
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class FixMissingBindingPropertySuggestionProvider : IDothtmlSuggestedActionProvider
    {
        private FixMissingBindingPropertyService FixPropertyService { get; }
        private ILicenseFacade LicenseFacade { get; }

        /// <summary>
        /// Gets the action identifier.
        /// </summary>
        private Guid ActionId => new Guid("B156D558-85DA-4248-9E31-2518E5EC3A70");

        [ImportingConstructor]
        public FixMissingBindingPropertySuggestionProvider(FixMissingBindingPropertyService fixPropertyService, ILicenseFacade licenseFacade)
        {
            FixPropertyService = fixPropertyService;
            LicenseFacade = licenseFacade;
        }

        public Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            return CanApplyAsync(suggestedActionContext);
        }

        /// <summary>
        /// Because of &amp;&amp;, IsLicensed is read only after the service check has returned
        /// true.
        /// </summary>
        private async Task<bool> CanApplyAsync(SuggestedActionContext suggestedActionContext)
        {
            return await FixPropertyService.CanApplyAsync(
                       suggestedActionContext.TextBuffer,
                       suggestedActionContext.CaretPosition,
                       suggestedActionContext.Attribute)
                   && LicenseFacade.IsLicensed;
        }

        /// <summary>
        /// Gets the suggested actions that can apply to the specified context.
        /// </summary>
        /// <param name="suggestedActionContext">The suggested action context.</param>
        /// <returns>All suggested actions that can apply to the specified context.</returns>
        public async Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            // This is evaluated again, independently of any earlier HasSuggestedActionsAsync
            // result, so the buffer's current state decides.
            if (await CanApplyAsync(suggestedActionContext))
            {
                var actionDescription = await FixPropertyService.GetActionDescriptionAsync(
                    suggestedActionContext.TextBuffer,
                    suggestedActionContext.CaretPosition,
                    suggestedActionContext.Attribute);

                // Returns a single action whose display name is "Generate missing property" and
                // whose display text is the service's description.
                return new[]
                {
                    new FixMissingBindingPropertySuggestedAction(
                        suggestedActionContext,
                        "Generate missing property",
                        actionDescription,
                        ActionId,
                        FixPropertyService)
                };
            }

            // Returns an empty array, not null, when the fix does not apply.
            return new ISuggestedAction[0];
        }
    }
}
