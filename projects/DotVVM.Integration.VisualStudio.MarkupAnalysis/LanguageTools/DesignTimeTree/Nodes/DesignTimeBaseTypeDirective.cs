/*
 * Represents a base-type directive in the design-time tree, whose single value expression names a
 * type. The name syntax is passed to the DesignTimeTypeDirective base and exposed back as
 * NameSyntax. The result symbol comes from the resolved type when there is one, and visitors are
 * routed to VisitBaseTypeDirective.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using DotVVM.Framework.Compilation;
    using DotVVM.Framework.Compilation.ControlTree;
    using DotVVM.Framework.Compilation.Parser.Binding.Parser;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
    using Microsoft.CodeAnalysis;

    public sealed class DesignTimeBaseTypeDirective : DesignTimeTypeDirective, IAbstractBaseTypeDirective
    {
        public DesignTimeBaseTypeDirective(
            DothtmlDirectiveNode node,
            BindingParserNode nameSyntax,
            ImmutableList<NamespaceImport> imports)
            : base(node, nameSyntax, imports)
        {
        }
        public BindingParserNode NameSyntax => this.NamespaceOrTypeSyntax;

        public override ISymbol ResultSymbol => this.ResolvedType?.Symbol;

        /// <summary>
        /// Explicit interface implementation exposes the same ResolvedType to the framework's
        /// IAbstractTypeSpecificationDirective, typed as ITypeDescriptor.
        /// </summary>
        ITypeDescriptor IAbstractTypeSpecificationDirective.ResolvedType => this.ResolvedType;

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitBaseTypeDirective(this);
        }

        /// <summary>
        /// The type name is the only value syntax root of this directive.
        /// </summary>
        protected override IReadOnlyList<BindingParserNode> GetValueSyntaxRoots()
        {
            return new[] { this.NameSyntax };
        }
    }
}
