/*
 * Pairs a Roslyn symbol with the range of markup text it was found for, as immutable data.
 */
using DotVVM.Framework.Compilation.Parser;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class QuickInfoTarget
    {
        public ISymbol Symbol { get; }

        public TextRange ActiveRange { get; }

        public QuickInfoTarget(ISymbol symbol, TextRange activeRange)
        {
            Symbol = symbol;
            ActiveRange = activeRange;
        }
    }
}
