/*
 * Exports a MEF Quick Info source provider for buffers of the "dothtml" content type. It creates a
 * new ExpressionHostQuickInfoSource on every call and hands it the context provider and license
 * facade it received through the importing constructor, so all the sources share these two
 * services.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.QuickInfo
{
    [Export(typeof(IAsyncQuickInfoSourceProvider))]
    [ContentType("dothtml")]
    [Name("Dothtml binding QuickInfo")]
    public class ExpressionHostQuickInfoProvider : IAsyncQuickInfoSourceProvider
    {
        private readonly DothtmlCompletionContextProvider contextProvider;
        private readonly ILicenseFacade licenseFacade;

        [ImportingConstructor]
        public ExpressionHostQuickInfoProvider(DothtmlCompletionContextProvider contextProvider, ILicenseFacade licenseFacade)
        {
            this.contextProvider = contextProvider;
            this.licenseFacade = licenseFacade;
        }

        public IAsyncQuickInfoSource TryCreateQuickInfoSource(ITextBuffer textBuffer)
        {
            return new ExpressionHostQuickInfoSource(textBuffer, contextProvider, licenseFacade);
        }
    }
}
