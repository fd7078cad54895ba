/*
 * Converts a runtime System.Type into a Roslyn TypeSyntax node for generated code. The method
 * recurses through generic arguments and array element types, so nested types such as List<int[]>
 * are built bottom-up. C# keywords are used for common primitives, and other types fall back to
 * their simple name without a namespace.
 */
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.CodeGenerating
{
    public static class TypeExtensions
    {
        public static TypeSyntax ToTypeSyntax(this Type type)
        {
            // Non-generic structs and string go here. Nullable<int> is a generic struct, so it
            // skips this branch and becomes Nullable<int> rather than int?.
            if ((type.IsValueType && !type.IsGenericType) || type == typeof(string))
            {
                // Only the eleven types below map to a keyword. A generic struct takes the
                // generic branch, and any other value type falls back to its simple name.
                var common = SyntaxKind.None;

                if (type == typeof(short))
                    common = SyntaxKind.ShortKeyword;
                else if (type == typeof(int))
                    common = SyntaxKind.IntKeyword;
                else if (type == typeof(long))
                    common = SyntaxKind.LongKeyword;
                else if (type == typeof(bool))
                    common = SyntaxKind.BoolKeyword;
                else if (type == typeof(string))
                    common = SyntaxKind.StringKeyword;
                else if (type == typeof(byte))
                    common = SyntaxKind.ByteKeyword;
                else if (type == typeof(float))
                    common = SyntaxKind.FloatKeyword;
                else if (type == typeof(char))
                    common = SyntaxKind.CharKeyword;
                else if (type == typeof(decimal))
                    common = SyntaxKind.DecimalKeyword;
                else if (type == typeof(double))
                    common = SyntaxKind.DoubleKeyword;
                else if (type == typeof(sbyte))
                    common = SyntaxKind.SByteKeyword;
                // An unlisted struct such as DateTime or UInt16 becomes an identifier with its CLR
                // name, so ushort is written as UInt16.
                return common == SyntaxKind.None
                    ? (TypeSyntax)SyntaxFactory.IdentifierName(type.Name)
                    : SyntaxFactory.PredefinedType(SyntaxFactory.Token(common));
            }
            else if (type.IsGenericType)
            {
                // The reflection name carries an arity suffix, so "Dictionary`2" is split at the
                // backtick to give "Dictionary".
                var name = SyntaxFactory.GenericName(SyntaxFactory.Identifier(type.Name.Split('`').FirstOrDefault()));
                // There is one comma fewer than the number of arguments, so Dictionary<string,
                // int> gets two nodes and one comma. A constructed type is expected here, because
                // an open definition has no GenericTypeArguments and the repeat count would be -1.
                var types = SyntaxFactory.TypeArgumentList(
                    arguments: SyntaxFactory.SeparatedList(
                        nodes: type.GenericTypeArguments.Select(a =>
                        {
                            return a.ToTypeSyntax();
                        }),
                        separators: Enumerable.Repeat(SyntaxFactory.Token(SyntaxKind.CommaToken), type.GenericTypeArguments.Length - 1)
                        ));
                // Each argument went through ToTypeSyntax, so string and int arguments are emitted
                // as keywords.
                return name.WithTypeArgumentList(types);
            }
            else if (type.IsArray)
            {
                // The element type is converted recursively, so int[][] becomes an int[] element
                // with one more omitted-size rank.
                return SyntaxFactory.ArrayType(ToTypeSyntax(type.GetElementType()))
                            .WithRankSpecifiers(SyntaxFactory.SingletonList(
                                                SyntaxFactory.ArrayRankSpecifier(
                                                    SyntaxFactory.SingletonSeparatedList<ExpressionSyntax>(
                                                        SyntaxFactory.OmittedArraySizeExpression()))));
            }
            else
            {
                // Any other reference type also uses only its simple Name, so System.Object
                // becomes Object.
                return SyntaxFactory.IdentifierName(type.Name);
            }
        }
    }
}
