/*
 * The view model type directive. It reuses the type resolution of DesignTimeTypeDirective, exposes
 * the resolved type symbol as its result symbol, and offers the type name syntax as its only value
 * syntax root.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public sealed class DesignTimeViewModelDirective : DesignTimeTypeDirective, IAbstractViewModelDirective
    {
        public DesignTimeViewModelDirective(DothtmlDirectiveNode node, BindingParserNode typeSyntax, ImmutableList<DotVVM.Framework.Compilation.NamespaceImport> imports) : base(node, typeSyntax, imports)
        {
        }
        public BindingParserNode NameSyntax => NamespaceOrTypeSyntax;

        /// <summary>
        /// Null until FillResolvedInfo has set a resolved type, and still null after resolution
        /// fails.
        /// </summary>
        public override ISymbol ResultSymbol => ResolvedType?.Symbol;

        ITypeDescriptor IAbstractTypeSpecificationDirective.ResolvedType => ResolvedType;

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitViewModelDirective(this);
        }

        /// <summary>
        /// A single root, because the whole type name is resolved as one syntax tree.
        /// </summary>
        protected override IReadOnlyList<BindingParserNode> GetValueSyntaxRoots() => new[] { NameSyntax };
    }
}
