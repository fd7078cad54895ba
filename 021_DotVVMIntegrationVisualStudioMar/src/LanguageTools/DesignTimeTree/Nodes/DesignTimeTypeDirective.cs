/*
 * Base for directives naming a type. It holds the resolved type and finds the resolved identifier
 * under a cursor. It takes the last entry of the type-name hierarchy and looks up the entry in
 * ResolvedIdentifiers with the same start and length.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public abstract class DesignTimeTypeDirective : DesignTimeQualifiedNameDirective
    {


        public DesignTimeTypeDirective(DothtmlDirectiveNode node, BindingParserNode nameSyntax) : base(node, nameSyntax)
        {
        }

        public DesignTimeTypeDescriptor ResolvedType { get; set; }

        public override ResolvedExpressionNode GetCursorNode(int cursorPosition)
        {
            IReadOnlyList<ResolvedExpressionNode> identifiers = this.ResolvedIdentifiers;

            // LastOrDefault picks the final entry of the parent chain. The result is null when the
            // cursor is outside the type name or the value is not a type name.
            var target = ParserExtensions.GetTypeDirectiveHierarchy(this.DirectiveNode, cursorPosition)?.LastOrDefault();
            if (target == null)
                return null;
            // Matching is by start and length only; no match returns null.
            ResolvedExpressionNode cursorNode = identifiers.FirstOrDefault(i => i.BindingParserNode.StartPosition == target.StartPosition && i.BindingParserNode.Length == target.Length);
            return cursorNode;
        }
    }
}
