/*
 * Extends the framework's view model directive compiler so that the view model type is resolved at
 * design time. The base class first builds the directive from its node, then its type syntax is
 * resolved against the file's imports through TypeDirectiveResolver. The result is filled into the
 * same directive object before it is returned.
 */
using System.Collections.Immutable;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Directives;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Validation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.DirectiveCompilation
{
    public class DesignTimeViewModelDirectiveCompiler : ViewModelDirectiveCompiler
    {
        /// <summary>
        /// Kept here because Resolve passes them to the type resolver.
        /// </summary>
        private readonly ImmutableList<NamespaceImport> imports;
        private readonly TypeDirectiveResolver typeDirectiveResolver;

        public DesignTimeViewModelDirectiveCompiler(
            ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, 
            IAbstractTreeBuilder treeBuilder, 
            string fileName, 
            ImmutableList<NamespaceImport> imports,
            TypeDirectiveResolver typeDirectiveResolver)
            : base(directiveNodesByName, treeBuilder, fileName, imports)
        {
            this.imports = imports;
            this.typeDirectiveResolver = typeDirectiveResolver;
        }
        
        protected override IAbstractViewModelDirective Resolve(DothtmlDirectiveNode directiveNode)
        {
            // The tree builder must produce a DesignTimeViewModelDirective here; otherwise the
            // cast yields null and the following line cannot read DirectiveNode.
            var directive = base.Resolve(directiveNode) as DesignTimeViewModelDirective;
            
            // Resolves the single type syntax against the imports, using the text range of the
            // directive's value token.
            var result = typeDirectiveResolver.ResolveNameOrTypeSyntax(directive.DirectiveNode.ValueNode.ValueToken.ToTextRange(), new[] { directive.NamespaceOrTypeSyntax }, imports);
            // Writes the resolution result onto the directive itself.
            directive.FillResolvedInfo(result);
            
            // Returns the directive created by the base class, now carrying the resolved view
            // model type.
            return directive;
        }
    }
}
