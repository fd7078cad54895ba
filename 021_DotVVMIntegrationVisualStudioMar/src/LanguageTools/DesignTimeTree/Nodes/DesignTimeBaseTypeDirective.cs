/*
 * Design-time node for the directive that names a view's base type; it reuses the type-directive
 * handling of its base class.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public sealed class DesignTimeBaseTypeDirective : DesignTimeTypeDirective, IAbstractBaseTypeDirective
    {
        public DesignTimeBaseTypeDirective(DothtmlDirectiveNode node, BindingParserNode nameSyntax)
            : base(node, nameSyntax)
        {
        }

        /// <summary>
        /// The result symbol is the Roslyn symbol of the type that the directive resolved to.
        /// </summary>
        public override ISymbol ResultSymbol => this.ResolvedType.Symbol;

        /// <summary>
        /// Explicit implementation that hands framework code the same resolved type, typed as
        /// ITypeDescriptor.
        /// </summary>
        ITypeDescriptor IAbstractTypeSpecificationDirective.ResolvedType => this.ResolvedType;

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            // Double dispatch: visitors receive this node through their base-type-directive
            // method.
            visitor.VisitBaseTypeDirective(this);
        }
    }
}
