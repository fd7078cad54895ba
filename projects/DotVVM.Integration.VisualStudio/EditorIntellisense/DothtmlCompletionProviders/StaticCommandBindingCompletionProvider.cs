/*
 * Registers the shared binding-value completion logic for staticCommand bindings without
 * overriding any of it.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    /// <summary>
    /// The two imported services go unchanged to the base constructor.
    /// </summary>
    [BindingCompletionProvider(DothtmlCompletionType.BindingValue, "staticCommand")]
    public class StaticCommandBindingCompletionProvider : BindingValueCompletionProviderBase
    {
        [ImportingConstructor]
        public StaticCommandBindingCompletionProvider(IDotvvmVersionProvider dotvvmVersionProvider, ICompletionIconProvider imageService)
            :base(dotvvmVersionProvider, imageService)
        {
        }
    }
}
