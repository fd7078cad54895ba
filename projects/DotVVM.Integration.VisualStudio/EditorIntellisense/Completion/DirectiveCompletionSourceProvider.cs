/*
 * Supplies the async completion source for DotVVM directives in dothtml views, ordered after the
 * HTML completion source provider. GetOrCreate returns null, so this source does not take part,
 * unless the view's buffer has both a dothtml buffer and a DothtmlDirective buffer. Otherwise it
 * creates one DirectiveCompletionSource per dothtml buffer and caches it in that buffer's
 * properties. The source receives the context provider, an array of the imported directive
 * completion providers and the two categorizers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completion
{
    [Export(typeof(IAsyncCompletionSourceProvider))]
    [ContentType("dothtml")]
    [Name("DotVVM Directive Completion Source Provider")]
    [Order(After = "HTML Completion Source Provider")]
    public class DirectiveCompletionSourceProvider : IAsyncCompletionSourceProvider
    {
        private readonly ILicenseFacade licenseFacade;
        private readonly IDothtmlCompletionContextProvider dothtmlCompletionContextProvider;
        /// <summary>
        /// These are Lazy imports with metadata; copying them with ToArray does not create the
        /// provider instances.
        /// </summary>
        private readonly IEnumerable<Lazy<IAsyncDothtmlCompletionProvider, IDirectiveCompletionProviderAttribute>> completionProviders;
        private readonly DirectiveCompletionSnapshotSpanCategorizer snapshotSpanCompletionCategorizer;
        private readonly DirectiveCompletionTypeCategorizer typeCompletionCompletionCategorizer;

        [ImportingConstructor]
        public DirectiveCompletionSourceProvider(
            ILicenseFacade licenseFacade,
            IDothtmlCompletionContextProvider dothtmlCompletionContextProvider,
            [ImportMany] IEnumerable<Lazy<IAsyncDothtmlCompletionProvider, IDirectiveCompletionProviderAttribute>> completionProviders, 
            DirectiveCompletionSnapshotSpanCategorizer snapshotSpanCompletionCategorizer,
            DirectiveCompletionTypeCategorizer typeCompletionCompletionCategorizer)
        {
            this.licenseFacade = licenseFacade;
            this.dothtmlCompletionContextProvider = dothtmlCompletionContextProvider;
            this.completionProviders = completionProviders;
            this.snapshotSpanCompletionCategorizer = snapshotSpanCompletionCategorizer;
            this.typeCompletionCompletionCategorizer = typeCompletionCompletionCategorizer;
        }

        public IAsyncCompletionSource GetOrCreate(ITextView textView)
        {
            var dothtmlBuffer = textView.TextBuffer.GetDothtmlBuffer();

            if (textView.TextBuffer.GetSpecificBuffer("DothtmlDirective") == null ||
                dothtmlBuffer == null)
                return null;

            // The source is cached on the dothtml buffer rather than on the view, so views that
            // share the buffer get the same source. The factory runs only on the first call, which
            // also fixes the provider array at that moment.
            return dothtmlBuffer.Properties.GetOrCreateSingletonProperty(() => new DirectiveCompletionSource(
                dothtmlCompletionContextProvider,
                completionProviders.ToArray(),
                snapshotSpanCompletionCategorizer,
                typeCompletionCompletionCategorizer));
        }
    }
}
