/*
 * Registers with Visual Studio as the binding completion source provider for the dothtml content
 * type, ordered after the HTML completion source. Its constructor receives the license check,
 * context provider, categorizers and all exported binding completion providers through MEF, and
 * GetOrCreate hands them to one BindingCompletionSource per dothtml buffer.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using DotVVM.Integration.VisualStudio.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completion
{
    /// <summary>
    /// Visual Studio discovers this provider through the exported interface and only asks it for
    /// views with dothtml content.
    /// </summary>
    [Export(typeof(IAsyncCompletionSourceProvider))]
    [Name("DotVVM Binding Completion Source Provider")]
    [Order(After = "HTML Completion Source Provider")]
    [ContentType("dothtml")]
    public class BindingCompletionSourceProvider : IAsyncCompletionSourceProvider
    {
        private readonly ILicenseFacade licenseFacade;
        private readonly IDothtmlCompletionContextProvider dothtmlCompletionContextProvider;
        private readonly IAsyncDothtmlCompletionProvider[] completionProviders;
        private readonly BindingCompletionSnapshotSpanCategorizer snapshotSpanCompletionCategorizer;
        private readonly BindingCompletionTypeCategorizer typeCompletionCompletionCategorizer;

        /// <summary>
        /// ImportMany gathers every exported IAsyncDothtmlCompletionProvider into the array that
        /// each created source then filters.
        /// </summary>
        [ImportingConstructor]
        public BindingCompletionSourceProvider(
            ILicenseFacade licenseFacade,
            IDothtmlCompletionContextProvider dothtmlCompletionContextProvider,
            [ImportMany(typeof(IAsyncDothtmlCompletionProvider))]
            IAsyncDothtmlCompletionProvider[] completionProviders,
            BindingCompletionSnapshotSpanCategorizer snapshotSpanCompletionCategorizer,
            BindingCompletionTypeCategorizer typeCompletionCompletionCategorizer)
        {
            this.licenseFacade = licenseFacade;
            this.dothtmlCompletionContextProvider = dothtmlCompletionContextProvider;
            this.completionProviders = completionProviders;
            this.snapshotSpanCompletionCategorizer = snapshotSpanCompletionCategorizer;
            this.typeCompletionCompletionCategorizer = typeCompletionCompletionCategorizer;
        }

        public IAsyncCompletionSource GetOrCreate(ITextView textView)
        {
            // Both the directive buffer and the dothtml buffer must be found in the view's buffer
            // graph; otherwise no source is offered for this view.
            var directiveTextBuffer = textView.TextBuffer.GetSpecificBuffer("DothtmlDirective");
            var dothtmlTextBuffer = textView.TextBuffer.GetDothtmlBuffer();

            if (directiveTextBuffer == null || dothtmlTextBuffer == null)
            {
                return null;
            }

            // The source is cached in the dothtml buffer's property bag, so it is built on the
            // first request and every later call for that buffer reuses the same instance.
            return
                dothtmlTextBuffer.Properties.GetOrCreateSingletonProperty(
                    () => new BindingCompletionSource(
                        licenseFacade,
                        dothtmlCompletionContextProvider,
                        completionProviders,
                        snapshotSpanCompletionCategorizer,
                        typeCompletionCompletionCategorizer)
                );
        }
    }
}
