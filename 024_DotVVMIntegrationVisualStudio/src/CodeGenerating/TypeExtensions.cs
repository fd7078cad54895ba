/*
 * Builds Roslyn type syntax for a runtime Type, for use in generated C# code. C# keyword types
 * become predefined keyword tokens. Generic types recurse into their type arguments, arrays
 * recurse into their element type, and anything else falls back to the bare type name.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.CodeGenerating
{
    public static class TypeExtensions
    {
        public static TypeSyntax ToTypeSyntax(this Type type)
        {
            // Only value types and string are checked against the keyword table. Value types not
            // listed below, such as uint or DateTime, leave kind as None and fall through to the
            // later branches.
            if (type.IsValueType || type == typeof(string))
            {
                var kind = SyntaxKind.None;

                if (type == typeof(short))
                {
                    kind = SyntaxKind.ShortKeyword;
                }
                else if (type == typeof(int))
                {
                    kind = SyntaxKind.IntKeyword;
                }
                else if (type == typeof(long))
                {
                    kind = SyntaxKind.LongKeyword;
                }
                else if (type == typeof(bool))
                {
                    kind = SyntaxKind.BoolKeyword;
                }
                else if (type == typeof(string))
                {
                    kind = SyntaxKind.StringKeyword;
                }
                else if (type == typeof(byte))
                {
                    kind = SyntaxKind.ByteKeyword;
                }
                else if (type == typeof(float))
                {
                    kind = SyntaxKind.FloatKeyword;
                }
                else if (type == typeof(char))
                {
                    kind = SyntaxKind.CharKeyword;
                }
                else if (type == typeof(decimal))
                {
                    kind = SyntaxKind.DecimalKeyword;
                }
                else if (type == typeof(double))
                {
                    kind = SyntaxKind.DoubleKeyword;
                }
                else if (type == typeof(sbyte))
                {
                    kind = SyntaxKind.SByteKeyword;
                }

                // For an unlisted type such as Nullable<int>, kind is still None here, so it
                // continues to the generic branch and becomes Nullable<int>.
                if (kind != SyntaxKind.None)
                {
                    return SyntaxFactory.PredefinedType(SyntaxFactory.Token(kind));
                }
            }
            if (type.IsGenericType)
            {
                // The reflection name of a generic type carries an arity suffix, so "Dictionary`2"
                // is split at the backtick to give "Dictionary". The namespace is not included.
                var genericTypeSyntax = SyntaxFactory.GenericName(SyntaxFactory.Identifier(type.Name.Split('`').FirstOrDefault()));
                // There is one separator fewer than the number of arguments: Dictionary<string,
                // int> has two arguments and gets one comma.
                var argumentListSyntax = SyntaxFactory.TypeArgumentList(
                    SyntaxFactory.SeparatedList(
                        type.GenericTypeArguments.Select(a => a.ToTypeSyntax()),
                        Enumerable.Repeat(
                            SyntaxFactory.Token(SyntaxKind.CommaToken),
                            type.GenericTypeArguments.Length - 1
                        )
                    )
                );
                return genericTypeSyntax.WithTypeArgumentList(argumentListSyntax);
            }
            if (type.IsArray)
            {
                // A single empty rank specifier is appended, so element type int yields int[].
                return SyntaxFactory.ArrayType(type.GetElementType().ToTypeSyntax()).WithRankSpecifiers(SyntaxFactory.SingletonList(SyntaxFactory.ArrayRankSpecifier(SyntaxFactory.SingletonSeparatedList<ExpressionSyntax>(SyntaxFactory.OmittedArraySizeExpression()))));
            }

            // Only the simple Name is emitted, without namespace, so System.DateTime becomes
            // DateTime.
            return SyntaxFactory.IdentifierName(type.Name);
        }
    }
}
