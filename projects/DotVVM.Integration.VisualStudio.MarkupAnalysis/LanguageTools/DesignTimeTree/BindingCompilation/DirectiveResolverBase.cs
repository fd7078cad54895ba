/*
 * Serves as the shared base for resolvers that turn DotVVM binding-parser nodes into Roslyn syntax
 * and report errors. A Compilation and an ISyntaxGenerator are set once in the constructor and
 * reused by the helpers. Two error collectors cover different stages: one takes nodes from the
 * parser, the other takes identifiers that semantic resolution left without a symbol. The member
 * and using builders tag their output with its generated name and with the node's origin
 * annotation.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser;
using BindingParserNode = DotVVM.Framework.Compilation.Parser.Binding.Parser.BindingParserNode;
using TypeOrFunctionReferenceBindingParserNode = DotVVM.Framework.Compilation.Parser.Binding.Parser.TypeOrFunctionReferenceBindingParserNode;
using IdentifierNameBindingParserNode = DotVVM.Framework.Compilation.Parser.Binding.Parser.IdentifierNameBindingParserNode;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public abstract class DirectiveResolverBase
    {
        /// <summary>
        /// Used as the annotation kind on generated fields and usings; the annotation data is the
        /// generated name, such as filed_2 or alias_2.
        /// </summary>
        internal const string AnnotationKind = "definition";
        internal const string RoslynViewModelClassName = "LocalViewModelClass";

        public Compilation Compilation { get; }

        public ISyntaxGenerator SyntaxGenerator { get; }

        public DirectiveResolverBase(Compilation compilation, ISyntaxGenerator syntaxGenerator)
        {
            Compilation = compilation;
            SyntaxGenerator = syntaxGenerator;
        }

        /// <summary>
        /// Only identifier-name nodes with a null Symbol are reported; unresolved nodes of other
        /// kinds produce no error here, and an empty list yields an empty array.
        /// </summary>
        protected BindingError[] GetErrors(IReadOnlyList<ResolvedExpressionNode> resolvedIdentifiers)
        {
            return resolvedIdentifiers.Where(identifier => identifier.Symbol == null && identifier.BindingParserNode.Is<IdentifierNameBindingParserNode>())
                                      .Select(identifier => new BindingError($"Identifier {identifier.BindingParserNode.CastTo<IdentifierNameBindingParserNode>().Name} could not be resolved.", identifier.BindingParserNode)).ToArray();
        }

        protected BindingError[] GetErrors(BindingParserNode expression)
        {
            // A null expression yields an empty array rather than throwing.
            if (expression == null)
            {
                return new BindingError[0];
            }
            // Every node from EnumerateNodes contributes one BindingError per entry in NodeErrors,
            // positioned at that node's start and length, so a node with two errors gives two
            // entries.
            return expression.EnumerateNodes().SelectMany((expresionNode) => expresionNode.NodeErrors.Select(e => new BindingError(e, expresionNode.StartPosition, expresionNode.Length))).ToArray();
        }

        protected MemberDeclarationSyntax CreateMemberForType(TypeSyntax type, int index)
        {
            // Takes the Data of the first "origin" annotation on the type and falls back to
            // "default" when there is none; it is copied into the "symbolOrigin" annotation.
            var definitionSymbol = type.GetAnnotations("origin")?.FirstOrDefault()?.Data ?? "default";

            // The cast requires SyntaxGenerator to be a RoslynCodeGenerator, otherwise an
            // InvalidCastException is thrown; index 3 produces a public field filed_3, annotated
            // with that same name.
            return ((RoslynCodeGenerator)SyntaxGenerator).CreateField(type, $"filed_{index}", AccessKind.Public, false, false).WithAdditionalAnnotations(new SyntaxAnnotation(AnnotationKind, $"filed_{index}"),
                                                                                                                                 new SyntaxAnnotation("symbolOrigin", definitionSymbol));
        }
        protected UsingDirectiveSyntax CreateAliasedUsing(NameSyntax name, int index)
        {
            var definitionSymbol = name.GetAnnotations("origin")?.FirstOrDefault()?.Data ?? "default";

            // Index 0 produces the alias alias_0, with the same origin fallback as for fields.
            return SyntaxGenerator.CreateUsingDirective($"alias_{index}", name).WithAdditionalAnnotations(new SyntaxAnnotation(AnnotationKind, $"alias_{index}"),
                                                                                                                                  new SyntaxAnnotation("symbolOrigin", definitionSymbol));
        }

        /// <summary>
        /// Type-or-function reference nodes are converted with ToTypeReference; any other node,
        /// including null, is returned unchanged.
        /// </summary>
        protected BindingParserNode UnwrapTypeSyntax(BindingParserNode nameOrType)
        {
            if (!(nameOrType is TypeOrFunctionReferenceBindingParserNode typeExpr))
                return nameOrType;
            return typeExpr.ToTypeReference();
        }
    }
}
