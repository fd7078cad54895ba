/*
 * Result objects for editor features. CompletionTarget carries the symbol to complete on, plus
 * flags. QuickInfoTarget pairs a symbol with the range it describes.
 */
using Microsoft.CodeAnalysis;
using DotVVM.Framework.Compilation.Parser;
using Microsoft.CodeAnalysis.Text;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class CompletionTarget
    {
        /// <summary>
        /// Shared instance for no usable target: no symbol, marked as an error, no member access,
        /// not static.
        /// </summary>
        public static CompletionTarget Error { get; } = new CompletionTarget(null, true, false, false);
        public ISymbol Symbol { get; }
        public bool IsErrorSymbol { get; }
        public bool IsMemberAccess { get; }
        public bool InStaticContext { get; }

        public CompletionTarget(ISymbol symbol, bool isError, bool isMemberAccess, bool inStaticContext)
        {
            Symbol = symbol;
            IsErrorSymbol = isError;
            IsMemberAccess = isMemberAccess;
            InStaticContext = inStaticContext;
        }
    }

    public class QuickInfoTarget
    {
        public ISymbol Symbol { get; }
        /// <summary>
        /// May be null when no identifier lies under the cursor.
        /// </summary>
        public TextRange ActiveRange { get; }

        public QuickInfoTarget(ISymbol symbol, TextRange activeRange)
        {
            Symbol = symbol;
            ActiveRange = activeRange;
        }
    }
}
