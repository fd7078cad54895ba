/*
 * Design-time node for an import directive: the qualified-name base handles the name syntax, an
 * optional alias syntax is stored, and the imported namespace or type symbol is assigned once it
 * is known. Cursor lookup maps a position to the innermost node of the import directive and
 * returns the resolved identifier with the same range.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using Microsoft.CodeAnalysis;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public sealed class DesignTimeImportDirective : DesignTimeQualifiedNameDirective, IAbstractImportDirective
    {
        public bool HasAlias => this.AliasSyntax != null;

        /// <summary>
        /// IsNamespace and IsType read ImportedSymbol directly, so they need it to have been
        /// assigned first.
        /// </summary>
        public bool IsNamespace => this.ImportedSymbol.IsNamespace;

        public bool IsType => this.ImportedSymbol.IsType;

        public BindingParserNode AliasSyntax { get; }

        public INamespaceOrTypeSymbol ImportedSymbol { get; set; }

        /// <summary>
        /// Quick info and similar features receive the imported namespace or type as the
        /// directive's result symbol.
        /// </summary>
        public override ISymbol ResultSymbol => ImportedSymbol;

        public DesignTimeImportDirective(DothtmlDirectiveNode node, BindingParserNode aliasSyntax, BindingParserNode nameSyntax)
            : base(node, nameSyntax)
        {
            AliasSyntax = aliasSyntax;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor) => visitor.VisitImportDirective(this);

        public override ResolvedExpressionNode GetCursorNode(int cursorPosition)
        {
            var b = ResolvedIdentifiers;
            // The hierarchy call is null-conditional, so both a null hierarchy and an empty one
            // lead to a null result.
            var targetNode = DirectiveNode.GetImportDirectiveHierarchy(cursorPosition)?.LastOrDefault();
            if (targetNode == null)
                return null;
            // An identifier matches only when both start position and length equal the innermost
            // node's, so an enclosing node with the same start but a different length is not
            // returned.
            return b.FirstOrDefault(i => i.BindingParserNode.StartPosition == targetNode.StartPosition && i.BindingParserNode.Length == targetNode.Length);
        }
    }
}
