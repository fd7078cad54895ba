using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    /// <summary>
    /// Resolves the name of an @import directive: each name becomes the target of a generated
    /// using alias, and Roslyn tells which namespace or type the first alias stands for.
    /// </summary>
    public sealed class NamespaceDirectiveResolver : NamespaceOrTypeDirectiveResolver
    {
        public NamespaceDirectiveResolver(Compilation compilation, ISyntaxGenerator syntaxGenerator) : base(compilation, syntaxGenerator)
        {
        }

        protected override SyntaxTree CreateSyntaxTree(IEnumerable<ExpressionSyntax> nameRoslynSynataxes, IEnumerable<UsingDirectiveSyntax> usings)
        {
            var aliases = nameRoslynSynataxes.Select((name, index) => CreateAliasedUsing(name as NameSyntax ?? SyntaxFactory.ParseName(name.ToString()), index));
            return SyntaxGenerator.CreateTree(Compilation, usings.Concat(aliases), "Namespace123");
        }

        protected override SymbolInfo GetResolvedSymbol(SemanticModel model, CompilationUnitSyntax roslynRoot)
        {
            var alias = roslynRoot.GetAnnotatedNodes(AnnotationKind).OfType<UsingDirectiveSyntax>().First();
            return model.GetSymbolInfo(alias.Name);
        }
    }
}
