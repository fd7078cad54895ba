/*
 * Holds what a completion request points at as immutable data: a Roslyn symbol plus flags for an
 * error, a member access and a static context. The shared Error instance has no symbol and only
 * the error flag set.
 */
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class CompletionTarget
    {
        public ISymbol Symbol { get; }
        public bool IsErrorSymbol { get; }
        public bool IsMemberAccess { get; }
        public bool InStaticContext { get; }

        public static CompletionTarget Error { get; } = new CompletionTarget(null, true, false, false);

        public CompletionTarget(ISymbol symbol, bool isError, bool isMemberAccess, bool inStaticContext)
        {
            Symbol = symbol;
            IsErrorSymbol = isError;
            IsMemberAccess = isMemberAccess;
            InStaticContext = inStaticContext;
        }
    }
}
