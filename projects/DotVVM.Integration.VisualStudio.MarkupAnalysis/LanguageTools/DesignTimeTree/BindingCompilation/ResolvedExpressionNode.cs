/*
 * Pairs a node of a parsed binding with the Roslyn symbol and syntax node it resolved to, plus the
 * range of the binding value and a flag for DotVVM keywords. The debugger shows it as the binding
 * text, an arrow and the symbol, or none when no symbol was found.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using Microsoft.CodeAnalysis;
using System.Diagnostics;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    [DebuggerDisplay("{ToDisplayString(),nq}")]
    public class ResolvedExpressionNode
    {
        public ResolvedExpressionNode(ISymbol symbol, SyntaxNode roslynNode, BindingParserNode bindingParserNode, ITextRange resolvedValueRange, bool isDotvvmKeyword)
        {
            Symbol = symbol;
            BindingParserNode = bindingParserNode;
            RoslynSyntaxNode = roslynNode;
            ValueRange = resolvedValueRange;
            IsDotvvmKeyword = isDotvvmKeyword;
        }

        public ISymbol Symbol { get; }

        public SyntaxNode RoslynSyntaxNode { get; }

        public BindingParserNode BindingParserNode { get; }

        public ITextRange ValueRange { get; }

        public bool IsDotvvmKeyword { get; }

        /// <summary>
        /// The parser node's range is offset by where the binding value starts.
        /// </summary>
        public TextRange GetAbsoluteRange() => BindingParserNode.Offset(ValueRange.StartPosition);

        public string ToDisplayString() => $"{BindingParserNode.ToDisplayString()} -> {Symbol?.ToDisplayString() ?? "none"}";
    }
}
