/*
 * Extends the framework's import directive compilation so that each import directive also carries
 * resolved name or type information for design-time use. Resolve lets the base class build the
 * directive. It then passes the directive's name syntax and the range of its value token to the
 * injected NamespaceDirectiveResolver, and stores the result on the directive with
 * FillResolvedInfo.
 */
using System.Collections.Immutable;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Directives;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.DirectiveCompilation
{
    public class DesignTimeImportDirectiveCompiler : ImportDirectiveCompiler
    {
        private readonly NamespaceDirectiveResolver namespaceDirectiveResolver;

        /// <summary>
        /// The resolver is kept for every later Resolve call; the directive map and tree builder go
        /// to the base unchanged.
        /// </summary>
        public DesignTimeImportDirectiveCompiler(
            ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName,
            IAbstractTreeBuilder treeBuilder,
            NamespaceDirectiveResolver namespaceDirectiveResolver) : base(directiveNodesByName, treeBuilder)
        {
            this.namespaceDirectiveResolver = namespaceDirectiveResolver;
        }

        protected override IAbstractImportDirective Resolve(DothtmlDirectiveNode directiveNode)
        {
            // The base result is expected to be a DesignTimeImportDirective, since its node and
            // syntax are read right after.
            var designTimeDirective = base.Resolve(directiveNode) as DesignTimeImportDirective;
            // Only this directive's own syntax is passed, with an empty import list, so the result
            // depends on no other import on the page.
            var resolvedInfo = this.namespaceDirectiveResolver.ResolveNameOrTypeSyntax(designTimeDirective.DirectiveNode.ValueNode.ValueToken.ToTextRange(), new[] { designTimeDirective.NamespaceOrTypeSyntax }, namespaceImports: ImmutableList<Framework.Compilation.NamespaceImport>.Empty);
            designTimeDirective.FillResolvedInfo(resolvedInfo);
            return designTimeDirective;
        }
    }
}
