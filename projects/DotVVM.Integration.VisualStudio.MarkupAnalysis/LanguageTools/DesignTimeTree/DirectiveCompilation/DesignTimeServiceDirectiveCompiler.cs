/*
 * Extends the framework's service inject directive compiler so that the injected type is resolved
 * at design time. The base class first builds the directive from its node, then the directive's
 * type syntax is resolved against the file's imports through TypeDirectiveResolver. The outcome is
 * written back onto the same directive object.
 */
using System.Collections.Immutable;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Directives;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.DirectiveCompilation
{
    public class DesignTimeServiceDirectiveCompiler : ServiceDirectiveCompiler
    {
        /// <summary>
        /// Kept here because Resolve passes them to the type resolver.
        /// </summary>
        private readonly ImmutableList<NamespaceImport> imports;
        private readonly TypeDirectiveResolver typeDirectiveResolver;

        public DesignTimeServiceDirectiveCompiler(
            ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, 
            IAbstractTreeBuilder treeBuilder, 
            ImmutableList<NamespaceImport> imports,
            TypeDirectiveResolver typeDirectiveResolver)
            : base(directiveNodesByName, treeBuilder, imports)
        {
            this.imports = imports;
            this.typeDirectiveResolver = typeDirectiveResolver;
        }

        protected override IAbstractServiceInjectDirective Resolve(DothtmlDirectiveNode directiveNode)
        {
            // The tree builder must produce a DesignTimeServiceInjectDirective here; with any
            // other type the cast gives null and the next line cannot read DirectiveNode.
            var directive = base.Resolve(directiveNode) as DesignTimeServiceInjectDirective;
            
            // Resolves the single type syntax against the imports, using the text range of the
            // directive's value token.
            var result = typeDirectiveResolver.ResolveNameOrTypeSyntax(directive.DirectiveNode.ValueNode.ValueToken.ToTextRange(), new[] { directive.NamespaceOrTypeSyntax }, imports);
            // Stores the resolution result on the directive itself.
            directive.FillResolvedInfo(result);
            
            // Returns the directive created by the base class, now carrying the resolved type.
            return directive;
        }
    }
}
