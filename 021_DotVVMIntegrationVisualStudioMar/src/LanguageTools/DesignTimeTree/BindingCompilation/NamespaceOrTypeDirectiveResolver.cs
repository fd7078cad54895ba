/*
 * Resolves the qualified name in a directive by placing it in a generated C# using-alias and
 * asking Roslyn what it binds to. PopulateDirective translates the parsed name into Roslyn syntax
 * and wraps it as using UsingAlias123 = name; inside namespace Namespace123. It adds that tree to
 * the compilation and reads the symbol info of the alias target. The result goes to the abstract
 * FillResolvedInfo of a subclass. Afterwards, unresolved identifiers and the name's parser errors
 * are added to the directive as errors.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public abstract class NamespaceOrTypeDirectiveResolver
    {
        public Compilation Compilation { get; }
        public ISyntaxGenerator SyntaxGenerator { get; }

        public NamespaceOrTypeDirectiveResolver(Compilation compilation, ISyntaxGenerator syntaxGenerator)
        {
            this.Compilation = compilation;
            this.SyntaxGenerator = syntaxGenerator;
        }

        public void PopulateDirective(DesignTimeQualifiedNameDirective directive)
        {
            // The translator's annotation map links each generated Roslyn node back to its binding
            // parser node. ResolveIdentifiers relies on that map below, so this same instance is
            // passed to it.
            var nameParser = new NameTranslatorVisitor
            {
                Registry = IdentifierAliasRegistry.Default
            };

            // assembly qualified names are not allowed in variable names
            var expressionSyntaxNode = directive.NameSyntax.Is<AssemblyQualifiedNameBindingParserNode>() ? directive.NameSyntax.CastTo<AssemblyQualifiedNameBindingParserNode>().TypeName : directive.NameSyntax;
            var roslynNameSyntax = nameParser.Visit(expressionSyntaxNode);
            var usingDirective = SyntaxGenerator.CreateUsingDirective("UsingAlias123", roslynNameSyntax);
            var roslynSyntaxTree = SyntaxGenerator.CreateTree(SyntaxGenerator.CreateNamespace(new List<UsingDirectiveSyntax> { usingDirective }, "Namespace123"));
            // AddSyntaxTrees returns a new compilation and leaves the Compilation property
            // unchanged, so each call binds against the original compilation plus only this one
            // generated tree.
            var roslynSemanticModel = Compilation.AddSyntaxTrees(roslynSyntaxTree).GetSemanticModel(roslynSyntaxTree);
            var roslynCompilationUnit = roslynSyntaxTree.GetRoot().CastTo<CompilationUnitSyntax>();
            // The name is read back from the tree root because inserting a Roslyn node into a
            // parent creates new node instances, and the semantic model only accepts nodes that
            // belong to its own tree.
            var rightSideExpressionNode = roslynCompilationUnit.Members.First().CastTo<NamespaceDeclarationSyntax>().Usings.First().Name;
            var directiveTextRange = directive.DirectiveNode.ValueNode.ValueToken;
            var compilationSymbol = roslynSemanticModel.GetSymbolInfo(rightSideExpressionNode);

            FillResolvedInfo(directive, directive.DirectiveNode.NameNode.NameToken, directive.DirectiveNode.ValueNode.ValueToken, compilationSymbol, ExpressionResolverHelper.ResolveIdentifiers(Compilation, directiveTextRange, nameParser, roslynCompilationUnit, false));
            // This reads the identifiers that FillResolvedInfo stored on the directive. Only plain
            // identifier nodes without a symbol are reported; other unresolved nodes are skipped.
            foreach (var identifier in directive.ResolvedIdentifiers)
            {
                if (identifier.Symbol == null && identifier.BindingParserNode.Is<IdentifierNameBindingParserNode>())
                {
                    directive.AddError($"Identifier {identifier.BindingParserNode.CastTo<IdentifierNameBindingParserNode>().Name} could not be resolved.", identifier.BindingParserNode);
                }
            }

            // Errors that the binding parser attached to any node of the name are copied to the
            // directive at that node's position and length.
            foreach (var parserNode in directive.NameSyntax.EnumerateNodes())
            {
                var expresionNode = parserNode;
                expresionNode.NodeErrors.ForEach(e => directive.AddError(e, expresionNode.StartPosition, expresionNode.Length));
            }
        }

        protected abstract void FillResolvedInfo(DesignTimeQualifiedNameDirective directive, DothtmlToken nameToken, DothtmlToken valueToken, SymbolInfo symbolInfo, IReadOnlyList<ResolvedExpressionNode> resolvedIdentifiers);
    }
}
