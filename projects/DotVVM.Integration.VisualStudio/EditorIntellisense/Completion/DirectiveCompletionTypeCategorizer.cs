/*
 * Maps each directive caret category to the kind of completion to request. Both cases on the
 * directive start and on the name produce DirectiveName. Every case inside or after the value,
 * including whitespace after the name, produces DirectiveValue. When Categorize finds no matching
 * case, callers get the enum's default value instead of any of these.
 */
using System.ComponentModel.Composition;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completion
{
    [Export]
    public class DirectiveCompletionTypeCategorizer : DirectivaCompletionCategorizer<DothtmlCompletionType>
    {
        public override DothtmlCompletionType OnDirectiveName(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position)
        {
            return DothtmlCompletionType.DirectiveName;
        }

        /// <summary>
        /// Whitespace after the name starts the value, so typing there suggests directive
        /// values.
        /// </summary>
        public override DothtmlCompletionType OnDirectiveNameWhitespaces(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position)
        {
            return DothtmlCompletionType.DirectiveValue;
        }

        /// <summary>
        /// A caret on the start token asks for directive names, the same as a caret on the name.
        /// </summary>
        public override DothtmlCompletionType OnDirectiveStart(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position)
        {
            return DothtmlCompletionType.DirectiveName;
        }

        public override DothtmlCompletionType OnDirectiveValue(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position)
        {
            return DothtmlCompletionType.DirectiveValue;
        }

        public override DothtmlCompletionType OnDirectiveValueWhitespaces(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position)
        {
            return DothtmlCompletionType.DirectiveValue;
        }

        /// <summary>
        /// An identifier inside a parsed value still counts as a value. Of the categorizers here,
        /// only the span categorizer uses the identifier node itself.
        /// </summary>
        public override DothtmlCompletionType OnIdentifier(ITextSnapshot snapshot, DothtmlDirectiveNode directive, IdentifierNameBindingParserNode cbn, int position)
        {
            return DothtmlCompletionType.DirectiveValue;
        }
    }
}
