/*
 * Exports a MEF suggested-actions source provider for the "dothtml" content type. It imports every
 * IDothtmlSuggestedActionProvider through ImportMany, together with the threading service. It then
 * creates one DothtmlSuggestedActionsSource per view and buffer request, and every source it
 * creates shares the same provider collection and threading service.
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

        [ImportingConstructor]
        public DothtmlSuggestedActionsSourceProvider([ImportMany] IEnumerable<IDothtmlSuggestedActionProvider> actionProviders, IThreadingService threadingService)
        {
            ActionProviders = actionProviders;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Each call creates a new source, and each source subscribes to the buffer's
        /// document-ready notification in its constructor.
        /// </summary>
        public ISuggestedActionsSource CreateSuggestedActionsSource(ITextView textView, ITextBuffer textBuffer)
        {
            return new DothtmlSuggestedActionsSource(textView, textBuffer, threadingService, ActionProviders);
        }
    }
}
