/*
 * Base for directives whose value is a qualified name, serving editor completion and quick info.
 * Subclasses supply the resolved symbol and map a cursor to a resolved identifier. This class
 * turns that identifier into completion and quick-info targets and collects binding errors.
 * ResolvedIdentifiers starts empty and is settable, so cursor lookups find nothing until it is
 * filled.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public abstract class DesignTimeQualifiedNameDirective : DesignTimeDirective, IDothtmlExpressionHost
    {
        public abstract ISymbol ResultSymbol { get; }
        public abstract ResolvedExpressionNode GetCursorNode(int cursorPosition);
        /// <summary>
        /// Collects problems found in the name; HasError reports whether any exist.
        /// </summary>
        public List<BindingError> Errors { get; } = new List<BindingError>();
        public IReadOnlyList<ResolvedExpressionNode> ResolvedIdentifiers { get; set; } = new List<ResolvedExpressionNode>();

        public DesignTimeQualifiedNameDirective(DothtmlDirectiveNode node, BindingParserNode nameSyntax) : base(node)
        {
            NameSyntax = nameSyntax;
        }

        /// <summary>
        /// Gets the type name of this VM directive.
        /// </summary>
        public BindingParserNode NameSyntax { get; }

        public ITextRange ContainerRange => DothtmlNode;

        public ITextRange ExpressionRange => DirectiveNode.ValueNode.ValueToken;

        public bool HasError => Errors.Count > 0;

        public void AddError(string message, int start, int lenght)
        {
            Errors.Add(new BindingError(message, start, lenght));
        }
        public void AddError(string message, BindingParserNode node)
        {
            // Uses the parser node's start and length as the error span.
            AddError(message, node.StartPosition, node.Length);
        }

        public CompletionTarget GetCompletionTarget(Compilation hostCompilation, int cursorPosition)
        {
            var cursorNode = GetCursorNode(cursorPosition);
            // With no identifier under the cursor, the shared Error target is returned.
            if (cursorNode == null)
            {
                return CompletionTarget.Error;
            }
            var symbol = ExpressionResolverHelper.ResolveCompletionTarget(hostCompilation, cursorNode.RoslynSyntaxNode, out var isMemberAccess, out var inStaticContext);
            // Completion is only offered after a member access; otherwise the error target is
            // returned.
            if (!isMemberAccess)
                return CompletionTarget.Error;
            // IsErrorSymbol is true when the symbol is unresolved or is an error type. For
            // example, a null symbol with member access gives true.
            return new CompletionTarget(symbol, symbol == null && isMemberAccess || symbol?.Kind == SymbolKind.ErrorType, isMemberAccess, inStaticContext);
        }

        public QuickInfoTarget GetQuickInfoTarget(int cursorPosition)
        {
            // Inside the value token, the identifier under the cursor is described. Elsewhere,
            // such as on the directive name, the whole result symbol is described.
            var inTypeAlias = DirectiveNode.ValueNode.ValueToken.ContainsPosition(cursorPosition);
            var typeNode = GetCursorNode(cursorPosition);

            var symbol = inTypeAlias ? typeNode?.Symbol : ResultSymbol;

            // The identifier's parser node has value-relative positions, so it is shifted by the
            // value token's start to get a document range. Symbol and range are null when no
            // identifier matches.
            var range = inTypeAlias ? typeNode?.BindingParserNode.Offset(DirectiveNode.ValueNode.ValueToken.StartPosition).ToTextRange() : DirectiveNode.NameNode.NameToken.ToTextRange();

            return new QuickInfoTarget(symbol, range);
        }
    }
}
