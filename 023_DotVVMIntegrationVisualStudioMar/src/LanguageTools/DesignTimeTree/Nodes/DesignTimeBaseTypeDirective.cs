/*
 * Base-type directive node in the design-time tree. Parsing and type resolution come from
 * DesignTimeTypeDirective. It exposes the resolved type's Roslyn symbol as its result, or null
 * while unresolved, and sends visitors to VisitBaseTypeDirective.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public sealed class DesignTimeBaseTypeDirective : DesignTimeTypeDirective, IAbstractBaseTypeDirective
    {
        public DesignTimeBaseTypeDirective(DothtmlDirectiveNode node, BindingParserNode nameSyntax) : base(node, nameSyntax)
        {
        }

        public override ISymbol ResultSymbol => this.ResolvedType?.Symbol;
        /// <summary>
        /// Explicit implementation that hands the interface the same design-time descriptor as
        /// ResolvedType.
        /// </summary>
        ITypeDescriptor IAbstractTypeSpecificationDirective.ResolvedType => this.ResolvedType;

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitBaseTypeDirective(this);
        }
    }

}
