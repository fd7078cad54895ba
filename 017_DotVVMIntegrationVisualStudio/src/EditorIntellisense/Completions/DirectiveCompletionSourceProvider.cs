/*
 * A MEF export that creates the directive completion source for "DothtmlDirective" buffers,
 * ordered after the HTML completion source provider. The imported context provider, threading
 * service and lazy completion providers are passed into each source it creates.
 */
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    // completions in the directive (might be either in the inner value or directive name)
    [Export(typeof(ICompletionSourceProvider))]
    [Export(typeof(DirectiveCompletionSourceProvider))]
    [ContentType("DothtmlDirective")]
    [Name("DotVVM Directive Completion Source Provider")]
    [Order(After = "HTML Completion Source Provider")]
    public class DirectiveCompletionSourceProvider : ICompletionSourceProvider
    {
        [Import]
        public DothtmlCompletionContextProvider DothtmlCompletionContextProvider { get; set; }

        [Import]
        public IThreadingService ThreadingService { get; set; }

        [ImportMany]
        public IEnumerable<Lazy<IAsyncDothtmlCompletionProvider, IDirectiveCompletionProviderAttribute>> CompletionProviders { get; set; }


        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {

            // One source is cached per text buffer in the buffer's property bag. Later calls for
            // the same buffer reuse the first instance and the imports it captured then.
            return textBuffer.Properties.GetOrCreateSingletonProperty(() =>
                new DirectiveCompletionSource(DothtmlCompletionContextProvider, CompletionProviders, ThreadingService));
        }
    }
}
