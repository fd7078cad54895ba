/*
 * Base for directives whose value is a namespace or type name in binding syntax: the constructor
 * keeps the parsed name node for subclasses, and each subclass supplies the symbol that name
 * resolves to and the syntax nodes its value is made of.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public abstract class DesignTimeQualifiedNameDirective : DesignTimeDirective
    {
        public BindingParserNode NamespaceOrTypeSyntax { get; }

        /// <summary>
        /// The symbol the name resolved to; each subclass decides where it comes from.
        /// </summary>
        public abstract ISymbol ResultSymbol { get; }

        protected DesignTimeQualifiedNameDirective(
            DothtmlDirectiveNode node,
            BindingParserNode namespaceOrTypeSyntax,
            ImmutableList<NamespaceImport> imports
        )
            : base(node)
        {
            NamespaceOrTypeSyntax = namespaceOrTypeSyntax;
        }

        protected new abstract IReadOnlyList<BindingParserNode> GetValueSyntaxRoots();
    }
}
