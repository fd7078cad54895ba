using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure
{
    [Export(typeof(ISuggestedActionsSourceProvider))]
    [Name("DothtmlSuggestedActionsSourceProvider")]
    [ContentType("dothtml")]
    public class DothtmlSuggestedActionsSourceProvider : ISuggestedActionsSourceProvider
    {
        private IEnumerable<IDothtmlSuggestedActionProvider> ActionProviders { get; set; }

        [ImportingConstructor]
        public DothtmlSuggestedActionsSourceProvider(
            [ImportMany(typeof(IDothtmlSuggestedActionProvider))] IEnumerable<IDothtmlSuggestedActionProvider> actionProviders)
        {
            ActionProviders = actionProviders;
        }

        public ISuggestedActionsSource CreateSuggestedActionsSource(ITextView textView, ITextBuffer textBuffer)
        {
            return new DothtmlSuggestedActionsSource(textView, textBuffer, ActionProviders);
        }
    }
}
