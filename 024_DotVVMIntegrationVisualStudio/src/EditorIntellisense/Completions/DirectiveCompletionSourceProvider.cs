/*
 * MEF hands Visual Studio this provider for DothtmlDirective buffers, ordered after the HTML
 * completion source provider. It builds the directive completion source from the imported context
 * provider and completion providers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Html.Editor.Completion;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    [Export(typeof(DirectiveCompletionSourceProvider)), Export(typeof(ICompletionSourceProvider)), ContentType("DothtmlDirective")]
    [Name("DotVVM Directive Completion Source Provider")]
    [Order(After = "HTML Completion Source Provider")]
    public class DirectiveCompletionSourceProvider : ICompletionSourceProvider
    {
        [Import]
        public DothtmlCompletionContextProvider DothtmlCompletionContextProvider { get; set; }

        [ImportMany]
        public IEnumerable<Lazy<IDothtmlCompletionProvider, IDirectiveCompletionProviderAttribute>> CompletionProviders { get; set; }

        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {
            // The buffer property, keyed by type, keeps one source per buffer. Later calls reuse
            // it with the providers captured on first creation.
            return textBuffer.Properties.GetOrCreateSingletonProperty<DirectiveCompletionSource>(() => new DirectiveCompletionSource(DothtmlCompletionContextProvider, CompletionProviders));
        }
    }
}
