/*
 * Turns each completion case into the snapshot span a completion should cover. Value padding and
 * empty values give a span at the caret, and a nameless binding gives one at the name start. Name
 * cases give the name, extended through the separator when there is one, and identifiers give the
 * identifier node's span. The class is exported for composition, so other parts can import it.
 */
using Microsoft.VisualStudio.Text;
using System.ComponentModel.Composition;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Markup.Parser;
using DotVVM.Framework.ResourceManagement;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completion
{
    [Export]
    public sealed class BindingCompletionSnapshotSpanCategorizer: BindingCompletionCategorizer<SnapshotSpan>
    {
        protected override SnapshotSpan OnIdentifier(ITextSnapshot snapshot, DothtmlBindingNode binding, int position,
            BindingParserNode cbn)
        {
            var span = cbn.GetSnapshotSpanOrDefault(snapshot);
            if (!span.HasValue)
            {
                // The node has no span, so completion falls back to the caret position.
                return position.PointToSnapshotSpan(snapshot);
            }

            // Node positions count from the value token's start, as in GetCurrentTokens, so
            // shifting by that start places the span in the snapshot.
            return span.GetValueOrDefault().Shift(binding.ValueNode.ValueToken.StartPosition);
        }

        protected override SnapshotSpan OnValue(ITextSnapshot snapshot, DothtmlBindingNode binding)
        {
            return binding.ValueNode.ValueToken.ToSnapshotSpan(snapshot);
        }

        protected override SnapshotSpan OnValueWitespaces(ITextSnapshot snapshot, int position)
        {
            return position.PointToSnapshotSpan(snapshot);
        }

        protected override SnapshotSpan OnEmptyValue(ITextSnapshot snapshot, int position)
        {
            return position.PointToSnapshotSpan(snapshot);
        }

        protected override SnapshotSpan OnName(ITextSnapshot snapshot, DothtmlBindingNode binding)
        {
            // With no separator the name alone is returned; otherwise the span reaches past the
            // separator.
            if (!HasSeparator(binding))
            {
                return binding.NameNode.ToSnapshotSpan(snapshot);
            }
            return CreateNameSpanWithoutSeparator(snapshot, binding);
        }

        protected override SnapshotSpan OnEmpty(ITextSnapshot snapshot, DothtmlBindingNode binding)
        {
            return binding.NameNode.StartPosition.PointToSnapshotSpan(snapshot);
        }

        protected override SnapshotSpan OnBindingOpen(ITextSnapshot snapshot, DothtmlBindingNode binding)
        {
            if (!HasSeparator(binding))
            {
                return binding.NameNode.ToSnapshotSpan(snapshot);
            }
            return CreateNameSpanWithoutSeparator(snapshot, binding);
        }

        /// <summary>
        /// The span runs from the name start to the separator's end: a name at 10 with the
        /// separator ending at 16 gives start 10, length 6.
        /// </summary>
        private SnapshotSpan CreateNameSpanWithoutSeparator(ITextSnapshot snapshot, DothtmlBindingNode binding)
         => new SnapshotSpan(snapshot, binding.NameNode.StartPosition, binding.SeparatorToken.EndPosition - binding.NameNode.StartPosition);

        private bool HasSeparator(DothtmlBindingNode binding) => binding.SeparatorToken.Length > 0;
    }
}
