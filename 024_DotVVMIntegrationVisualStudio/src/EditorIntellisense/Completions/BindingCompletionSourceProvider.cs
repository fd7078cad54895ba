/*
 * Exports the binding completion source to the editor for the DothtmlBinding content type, ordered
 * after the HTML completion source. It imports the context provider, the license facade and every
 * exported IDothtmlCompletionProvider, and builds binding sources from them.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    [Export(typeof(ICompletionSourceProvider))]
    [ContentType("DothtmlBinding")]
    [Name("DotVVM Binding Completion Source Provider")]
    [Order(After = "HTML Completion Source Provider")]
    public class BindingCompletionSourceProvider : ICompletionSourceProvider
    {
        [Import]
        private ILicenseFacade LicenseFacade { get; set; }

        [Import]
        public DothtmlCompletionContextProvider DothtmlCompletionContextProvider { get; set; }

        [ImportMany(typeof(IDothtmlCompletionProvider))]
        public IDothtmlCompletionProvider[] CompletionProviders { get; set; }

        /// <summary>
        /// The singleton property is keyed by type, so each buffer keeps one source, built from the
        /// providers that were imported when it was first requested.
        /// </summary>
        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {
            return textBuffer.Properties.GetOrCreateSingletonProperty<BindingCompletionSource>
                (() => new BindingCompletionSource(DothtmlCompletionContextProvider, CompletionProviders, LicenseFacade));
        }
    }
}
