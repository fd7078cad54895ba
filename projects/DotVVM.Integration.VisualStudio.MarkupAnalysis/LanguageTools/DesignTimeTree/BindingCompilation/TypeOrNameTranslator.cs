using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    /// <summary>
    /// Translates dothtml type reference or name expression to roslyn representation
    /// </summary>
    public class TypeOrNameTranslator : ExpresionTranslatorBase<ExpressionSyntax>
    {
        /// <summary>
        /// Translates type reference dothtml parser node to roslyn representation
        /// </summary>
        protected override ExpressionSyntax VisitTypeReference(TypeReferenceBindingParserNode node)
        {
            // Each branch builds a Roslyn type by translating its inner type reference
            // recursively.
            switch (node)
            {
                case ActualTypeReferenceBindingParserNode actualTypeReference:
                    return Visit(actualTypeReference.Type);
                case NullableTypeReferenceBindingParserNode nullableTypeReference:
                    // The inner type must translate to a TypeSyntax; the `as` cast gives null
                    // otherwise.
                    return SyntaxFactory.NullableType(Visit(nullableTypeReference.InnerType) as TypeSyntax);
                case ArrayTypeReferenceBindingParserNode arrayTypeReference:
                    // An empty rank specifier produces a single-dimension array, such as int[].
                    return SyntaxFactory.ArrayType(Visit(arrayTypeReference.ElementType) as TypeSyntax, SyntaxFactory.SingletonList(SyntaxFactory.ArrayRankSpecifier()));
                case GenericTypeReferenceBindingParserNode genericTypeReference:
                    // The head of a generic type is either a member access (a.b.c<x>) or a plain
                    // identifier (a<x>); other heads fall through to the exception at the end.
                    var typeParams = (genericTypeReference.Type as ActualTypeReferenceBindingParserNode).Type ?? throw new InvalidOperationException("Unexpected type reference as part of generic type");
                    // compile type parameters recursively
                    var typeArgs = genericTypeReference.Arguments.Select(param => Visit(param) as TypeSyntax);
                    // create the generic type arguments list
                    var genericTypeArgumentList = SyntaxFactory.TypeArgumentList(new SeparatedSyntaxList<TypeSyntax>().AddRange(typeArgs));

                    // translate the head of the type
                    switch (typeParams)
                    {
                        // a.b.c<x, y>
                        case MemberAccessBindingParserNode memberAccess:
                            // The type arguments attach only to the last segment, so a.b.c<x, y>
                            // becomes QualifiedName(a.b, c<x, y>).
                            var qualifiedLeftSide = Visit(memberAccess.TargetExpression) as NameSyntax;
                            var qualifiedNameWithGenericArgument = SyntaxFactory.GenericName(
                                SyntaxFactory.Identifier(memberAccess.MemberNameExpression.Name),
                                genericTypeArgumentList);
                            return SyntaxFactory.QualifiedName(qualifiedLeftSide, AddAnnotations(qualifiedNameWithGenericArgument, memberAccess.MemberNameExpression));

                        // a<x, y>
                        case IdentifierNameBindingParserNode identifier:
                            // generic name is directly exportable
                            var name = SyntaxFactory.GenericName(SyntaxFactory.Identifier(identifier.Name), genericTypeArgumentList);
                            return AddAnnotations(name, identifier);
                    }
                    break;
            }
            // Reached for unhandled reference kinds and for generic heads that are neither member
            // access nor identifier.
            throw new InvalidOperationException("Inexpected type of TypeReferenceBindingParserNode");
        }

        /// <summary>
        /// Translates generic name dothtml parser node to roslyn representation
        /// </summary>
        protected override ExpressionSyntax VisitGenericName(GenericNameBindingParserNode node)
        {
            // Every type argument must translate to a TypeSyntax, or Cast throws
            // InvalidCastException when the list is built.
            var genericTypeArgumentList = node.TypeArguments.Select(Visit).ToList();
            var localName = SyntaxFactory.Identifier(node.Name);
            var typeArgumentList = SyntaxFactory.TypeArgumentList(SyntaxFactory.SeparatedList(genericTypeArgumentList.Cast<TypeSyntax>()));
            return SyntaxFactory.GenericName(localName, typeArgumentList);
        }

        /// <summary>
        /// Translates name dothtml parser node to roslyn representation
        /// </summary>
        protected override ExpressionSyntax VisitSimpleName(SimpleNameBindingParserNode node)
        {
            // A name found in the Registry is replaced by its registered expression. Any other
            // name becomes a plain identifier.
            if (Registry.Contains(node.Name))
            {
                return Registry.GetExpression(node.Name);
            }
            else
            {
                return SyntaxFactory.IdentifierName(node.Name);
            }
        }

        /// <summary>
        /// Translates member access dothtml parser node to roslyn representation
        /// </summary>
        protected override ExpressionSyntax VisitMemberAccess(MemberAccessBindingParserNode node)
        {
            // Both sides must be names for QualifiedName, so a.b.c nests as ((a.b).c).
            var leftHand = Visit(node.TargetExpression) as NameSyntax;
            var rightHand = Visit(node.MemberNameExpression) as SimpleNameSyntax;
            return SyntaxFactory.QualifiedName(leftHand, rightHand);
        }

        /// <summary>
        /// Translates assembly qualified reference dothtml parser node to roslyn representation
        /// </summary>
        protected override ExpressionSyntax VisitAssemblyQualifiedName(AssemblyQualifiedNameBindingParserNode node)
        {
            // The assembly part is dropped and only the type name is translated.
            return Visit(node.TypeName);
        }

        /// <summary>
        /// Translates predefined type dothtml parser node to roslyn representation
        /// </summary>
        protected override ExpressionSyntax VisitPredefinedTypeName(PredefinedTypeBindingParserNode node)
        {
            // Predefined type keywords come only from the default alias registry. A null result
            // means the keyword is unsupported.
            var expr = IdentifierAliasRegistry.Default.GetExpression(node.Name);
            if (expr == null)
                throw new NotSupportedException($"Predefined type {node.Name} is not supported!");
            return expr;
        }

        /// <summary>
        /// Performs a default visit in situation when current node type is unknown
        /// </summary>
        protected override ExpressionSyntax DefaultVisit(BindingParserNode node)
        {
            // Any node kind not handled above is not a type or name, so translation fails rather
            // than producing an expression.
            throw new NotSupportedException("Invalid Expresion, name cannot be translated.");
        }
    }
}
