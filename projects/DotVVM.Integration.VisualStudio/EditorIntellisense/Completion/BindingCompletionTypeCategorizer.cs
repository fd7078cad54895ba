/*
 * Labels each completion case as binding-name or binding-value completion, using the same case
 * order as the span categorizer. The opening token, a nameless binding and the name count as name
 * completion, and every case inside the value counts as value completion. When Categorize matches
 * no case, it returns this enum's default value rather than calling any of these methods.
 */
using Microsoft.VisualStudio.Text;
using System.ComponentModel.Composition;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completion
{
    [Export]
    public class BindingCompletionTypeCategorizer: BindingCompletionCategorizer<DothtmlCompletionType>
    {
        /// <summary>
        /// The caret is on the opening token, at the start of an empty name, or within the name, so
        /// a binding name is being completed.
        /// </summary>
        protected override DothtmlCompletionType OnBindingOpen(ITextSnapshot snapshot, DothtmlBindingNode binding)
        {
            return DothtmlCompletionType.BindingName;
        }

        protected override DothtmlCompletionType OnEmpty(ITextSnapshot snapshot, DothtmlBindingNode binding)
        {
            return DothtmlCompletionType.BindingName;
        }

        protected override DothtmlCompletionType OnName(ITextSnapshot snapshot, DothtmlBindingNode binding)
        {
            return DothtmlCompletionType.BindingName;
        }

        /// <summary>
        /// Empty values, padding, whole values and identifiers all sit after the separator, so each
        /// of them maps to BindingValue.
        /// </summary>
        protected override DothtmlCompletionType OnEmptyValue(ITextSnapshot snapshot, int position)
        {
            return DothtmlCompletionType.BindingValue;
        }

        protected override DothtmlCompletionType OnIdentifier(ITextSnapshot snapshot, DothtmlBindingNode binding, int position,
            BindingParserNode cbn)
        {
            return DothtmlCompletionType.BindingValue;
        }

        protected override DothtmlCompletionType OnValue(ITextSnapshot snapshot, DothtmlBindingNode binding)
        {
            return DothtmlCompletionType.BindingValue;
        }

        protected override DothtmlCompletionType OnValueWitespaces(ITextSnapshot snapshot, int position)
        {
            return DothtmlCompletionType.BindingValue;
        }

    }
}
