/*
 * Describes a binding expression inside its container: the result symbol, the collected
 * BindingErrors, the container and expression ranges, and the resolved identifiers.
 * Cursor-position lookups return the node, completion target or quick-info target at an offset.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using Microsoft.CodeAnalysis;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public interface IDothtmlExpressionHost
    {
        ISymbol ResultSymbol { get; }
        List<BindingError> Errors { get; }
        bool HasError { get; }

        ITextRange ContainerRange { get; }
        ITextRange ExpressionRange { get; }

        IReadOnlyList<ResolvedExpressionNode> ResolvedIdentifiers { get; }

        ResolvedExpressionNode GetCursorNode(int cursorPosition);
        CompletionTarget GetCompletionTarget(Compilation hostCompilation, int cursorPosition);
        QuickInfoTarget GetQuickInfoTarget(int cursorPosition);
        /// <summary>
        /// Errors can be recorded with an explicit start and length, or taken from a binding parser
        /// node.
        /// </summary>
        void AddError(string message, int start, int lenght);
        void AddError(string message, BindingParserNode node);
    }
}
