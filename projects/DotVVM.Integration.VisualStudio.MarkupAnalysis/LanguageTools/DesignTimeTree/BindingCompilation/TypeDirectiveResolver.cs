using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    /// <summary>
    /// Resolves a directive whose value must name a type: each name becomes the type of a field in
    /// a generated class, and Roslyn tells what the first field's type binds to. The directive node
    /// itself decides whether that symbol is a usable type.
    /// </summary>
    public sealed class TypeDirectiveResolver: NamespaceOrTypeDirectiveResolver
    {
        public TypeDirectiveResolver(Compilation compilation, ISyntaxGenerator syntaxGenerator) : base(compilation, syntaxGenerator)
        {
        }

        protected override SyntaxTree CreateSyntaxTree(IEnumerable<ExpressionSyntax> nameRoslynSynataxes, IEnumerable<UsingDirectiveSyntax> usings)
        {
            var fields = nameRoslynSynataxes.Select((name, index) => CreateMemberForType((TypeSyntax)name, index)).ToArray();
            return SyntaxGenerator.CreateTree(Compilation, usings, "Namespace123", SyntaxGenerator.CreateClass(RoslynViewModelClassName, fields));
        }

        protected override SymbolInfo GetResolvedSymbol(SemanticModel model, CompilationUnitSyntax roslynRoot)
        {
            var field = roslynRoot.GetAnnotatedNodes(AnnotationKind).OfType<FieldDeclarationSyntax>().First();
            return model.GetSymbolInfo(field.Declaration.Type);
        }
    }
}
