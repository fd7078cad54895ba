/*
 * Resolves the names or types in a directive by building a temporary Roslyn syntax tree, adding it
 * to the compilation and querying the resulting semantic model. Subclasses choose the shape of the
 * tree and which symbol counts as the result. ResolveNameOrTypeSyntax calls CreateSyntaxTree first
 * and GetResolvedSymbol afterwards. The returned ResolvedInfo combines that symbol, the resolution
 * of each identifier, and errors from both the parser and semantic stages.
 */
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Inference;
using DotVVM.Framework.Compilation.Parser;
using IdentifierNameBindingParserNode = DotVVM.Framework.Compilation.Parser.Binding.Parser.IdentifierNameBindingParserNode;
using MemberAccessBindingParserNode = DotVVM.Framework.Compilation.Parser.Binding.Parser.MemberAccessBindingParserNode;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public abstract class NamespaceOrTypeDirectiveResolver : DirectiveResolverBase
    {
        public NamespaceOrTypeDirectiveResolver(Compilation compilation, ISyntaxGenerator syntaxGenerator) : base(compilation, syntaxGenerator)
        {
        }

        /// <summary>
        /// Called only after the generated tree has been added, with that tree's model and root.
        /// </summary>
        protected abstract SymbolInfo GetResolvedSymbol(SemanticModel model, CompilationUnitSyntax roslynRoot);
        /// <summary>
        /// Receives the translated expressions in input order and one using directive per namespace
        /// import.
        /// </summary>
        protected abstract SyntaxTree CreateSyntaxTree(IEnumerable<ExpressionSyntax> nameRoslynSynataxes, IEnumerable<UsingDirectiveSyntax> usings);
        public ResolvedInfo ResolveNameOrTypeSyntax(ITextRange containingRange, BindingParserNode[] namesOrTypes, ImmutableList<NamespaceImport> namespaceImports)
        {
            // This same visitor instance is passed to ResolveIdentifiers later, so it must be the
            // one that translated the names.
            TypeOrNameTranslator visitor = new TypeOrNameTranslator();
            visitor.Registry = IdentifierAliasRegistry.Default;
            var unwrappedTypes = namesOrTypes.Select(nameOrType => UnwrapTypeSyntax(nameOrType));
            var renamedSyntax = unwrappedTypes.Select(t => visitor.Visit(t));
            // ToArray translates each node once here, but unwrappedTypes stays lazy and is
            // enumerated again when errors are collected.
            var nameRoslynSynataxes = renamedSyntax.ToArray();

            var usings = namespaceImports.Select(d => SyntaxGenerator.CreateUsingDirective(d));

            var namespacesAndTypeRootNoode = CreateSyntaxTree(nameRoslynSynataxes, usings);

            // AddSyntaxTrees returns a new compilation and leaves Compilation unchanged, so
            // generated trees do not pile up across calls.
            var extensions = Compilation.AddSyntaxTrees(namespacesAndTypeRootNoode);
            var model = extensions.GetSemanticModel(namespacesAndTypeRootNoode);
            var roslynRoot = namespacesAndTypeRootNoode.GetRoot().CastTo<CompilationUnitSyntax>();

            var resolvedSymbol = GetResolvedSymbol(model, roslynRoot);
            var resolvedIdentifiers = ExpressionResolverHelper.ResolveIdentifiers(model, containingRange, visitor, roslynRoot, false);

            // Parser errors from all unwrapped nodes come first, followed by one error for each
            // identifier name that has no symbol.
            var errors = unwrappedTypes.SelectMany(GetErrors).Concat(GetErrors(resolvedIdentifiers)).ToArray();
            return new ResolvedInfo(resolvedSymbol, resolvedIdentifiers, errors);
        }
    }
}
