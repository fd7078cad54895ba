using System;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;
using System.Threading;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.ExtractToProperty
{
    public class ExtractToPropertySuggestedAction : BaseHtmlSuggestedAction
    {
        public ExtractToPropertyService ExtractToPropertyService { get; }
        public ExtractToPropertySuggestedAction(
            SuggestedActionContext suggestedActionContext,
            ExtractToPropertyService extractToPropertyService,
            string displayName, Guid actionId) :
            base(suggestedActionContext, displayName, actionId)
        {
            ExtractToPropertyService = extractToPropertyService;
        }

        public override ImageMoniker IconMoniker => KnownMonikers.AddProperty;

        public override async Task InvokeAsync(CancellationToken cancellationToken)
        {
            await ExtractToPropertyService.ExtractToPropertyAsync(SuggestedActionContext.TextBuffer, SuggestedActionContext.Element, SuggestedActionContext.Attribute);
        }
    }
}
