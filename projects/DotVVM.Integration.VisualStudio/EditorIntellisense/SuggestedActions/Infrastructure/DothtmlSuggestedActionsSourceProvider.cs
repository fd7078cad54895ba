/*
 * Exports the suggested-actions source provider for the dothtml content type, creating one
 * DothtmlSuggestedActionsSource per view and buffer. That source shares the threading service and
 * the action providers imported by MEF.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure
{
    [Export(typeof(ISuggestedActionsSourceProvider))]
    [Name("DothtmlSuggestedActionsSourceProvider")]
    [ContentType("dothtml")]
    public class DothtmlSuggestedActionsSourceProvider : ISuggestedActionsSourceProvider
    {
        private readonly IThreadingService threadingService;

        private IEnumerable<IDothtmlSuggestedActionProvider> ActionProviders { get; }

        /// <summary>
        /// ImportMany gathers every exported IDothtmlSuggestedActionProvider; the same collection
        /// is handed to each source this provider creates.
        /// </summary>
        [ImportingConstructor]
        public DothtmlSuggestedActionsSourceProvider(
            [ImportMany(typeof(IDothtmlSuggestedActionProvider))] IEnumerable<IDothtmlSuggestedActionProvider> actionProviders,
            IThreadingService threadingService)
        {
            ActionProviders = actionProviders;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Creates a new source on every call; the source subscribes to events for the given view
        /// and buffer.
        /// </summary>
        public ISuggestedActionsSource CreateSuggestedActionsSource(ITextView textView, ITextBuffer textBuffer)
        {
            return new DothtmlSuggestedActionsSource(textView, textBuffer, threadingService, ActionProviders);
        }
    }
}
