/*
 * Exports, through MEF, a factory that gives each DothtmlBinding text buffer one
 * BindingCompletionSource, built from the imported context provider, every imported binding
 * completion provider, the license facade and the threading service. The source is cached in the
 * buffer's property bag, so later requests for the same buffer reuse the first instance.
 */
using System.ComponentModel.Composition;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    [ContentType("DothtmlBinding")]
    [Export(typeof(ICompletionSourceProvider))]
    [Name("DotVVM Binding Completion Source Provider")]
    [Order(After = "HTML Completion Source Provider")]
    public class BindingCompletionSourceProvider : ICompletionSourceProvider
    {
        [Import]
        private ILicenseFacade LicenseFacade { get; set; }
        
        [Import]
        private IThreadingService ThreadingService { get; set; }

        /// <summary>
        /// A class used to analyze the current completion context.
        /// </summary>
        [Import]
        public DothtmlCompletionContextProvider DothtmlCompletionContextProvider { get; set; }

#pragma warning disable 169, 649
        /// <summary>
        /// A list of all registered DotVVM binding completion providers.
        /// </summary>
        [ImportMany(typeof(IAsyncDothtmlCompletionProvider))]
        public IAsyncDothtmlCompletionProvider[] AsyncCompletionProviders { get; set; }
        

        /// <summary>
        /// Initializes the completion source.
        /// </summary>
        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {
            // The property is keyed on the source type, so the constructor runs once per buffer,
            // and the imports captured then stay with that buffer's source for its lifetime.
            return textBuffer.Properties.GetOrCreateSingletonProperty(() => new BindingCompletionSource(DothtmlCompletionContextProvider, AsyncCompletionProviders, LicenseFacade, ThreadingService));
        }
    }
}
