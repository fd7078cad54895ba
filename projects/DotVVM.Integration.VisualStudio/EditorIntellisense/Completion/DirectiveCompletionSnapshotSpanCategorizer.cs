/*
 * Turns each directive caret category into the snapshot span that completion should cover. The
 * start and name cases cover the name token, the value case covers the value token, and the
 * identifier case covers the identifier. For whitespace, or an identifier without a span, the
 * result is a point span at the caret. It is exported through MEF so other parts can import it.
 */
using System.ComponentModel.Composition;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completion
{
    [Export]
    public class DirectiveCompletionSnapshotSpanCategorizer : DirectivaCompletionCategorizer<SnapshotSpan>
    {
        public override SnapshotSpan OnDirectiveName(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position)
        {
            return directive.NameNode.NameToken.ToSnapshotSpan(snapshot);
        }

        public override SnapshotSpan OnDirectiveNameWhitespaces(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position)
        {
            return position.PointToSnapshotSpan(snapshot);
        }

        /// <summary>
        /// A caret on the start token still targets the name token, so a chosen entry replaces the
        /// whole name.
        /// </summary>
        public override SnapshotSpan OnDirectiveStart(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position)
        {
            return directive.NameNode.NameToken.ToSnapshotSpan(snapshot);
        }

        public override SnapshotSpan OnDirectiveValue(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position)
        {
            return directive.ValueNode.ValueToken.ToSnapshotSpan(snapshot);
        }

        public override SnapshotSpan OnDirectiveValueWhitespaces(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position)
        {
            return position.PointToSnapshotSpan(snapshot);
        }

        public override SnapshotSpan OnIdentifier(
            ITextSnapshot snapshot,
            DothtmlDirectiveNode directive,
            IdentifierNameBindingParserNode cbn,
            int position)
        {
            // The parsed identifier's span is relative to the value text, because parsing ran on
            // that text alone.
            var value = cbn.GetSnapshotSpanOrDefault(snapshot);

            if (value == null)
            {
                return position.PointToSnapshotSpan(snapshot);
            }

            // Shifting by the value token's start gives snapshot positions: an identifier at 3 to
            // 7 in a value starting at 20 ends up at 23 to 27.
            return value.GetValueOrDefault().Shift(directive.ValueNode.ValueToken.StartPosition);
        }
    }
}
