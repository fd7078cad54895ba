/*
 * Registers the completion provider for "resource" binding values; it overrides nothing, so its
 * suggestions and their filtering come entirely from the base class.
 */
using System.ComponentModel.Composition;
using DotVVM.Framework.Compilation.Binding;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    /// <summary>
    /// Provides completions for dothtml resource value bindings.
    /// </summary>
    [BindingCompletionProvider(DothtmlCompletionType.BindingValue, "resource")]
    public class ResourceBindingCompletionProvider : BindingCompletionProviderBase
    {
        /// <summary>
        /// MEF builds the provider through this constructor, and the glyph and DotVVM version
        /// services go straight to the base class.
        /// </summary>
        [ImportingConstructor]
        public ResourceBindingCompletionProvider(IGlyphService glyphService, IDotvvmVersionProvider dotvvmVersionProvider) : base(glyphService, dotvvmVersionProvider)
        {
        }
    }
}
