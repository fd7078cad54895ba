/*
 * The view-model directive: a type directive whose result symbol is the resolved type's symbol,
 * dispatched to the visitor's view-model handler.
 */
using Microsoft.CodeAnalysis;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public sealed class DesignTimeViewModelDirective : DesignTimeTypeDirective, IAbstractViewModelDirective
    {
        /// <summary>
        /// ResolvedType must be set before this is read.
        /// </summary>
        public override ISymbol ResultSymbol => ResolvedType.Symbol;
        ITypeDescriptor IAbstractTypeSpecificationDirective.ResolvedType => ResolvedType;

        public DesignTimeViewModelDirective(DothtmlDirectiveNode node, BindingParserNode nameSyntax) : base(node, nameSyntax)
        {
        }
        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitViewModelDirective(this);
        }
    }
}
