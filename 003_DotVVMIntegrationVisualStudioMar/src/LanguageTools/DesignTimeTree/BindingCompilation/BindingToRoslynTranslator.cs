/*
 * Translates a DotVVM binding parser tree into a Roslyn C# expression tree. Each node kind has its
 * own visitor method, and each of those methods calls Visit on its children, so every result,
 * nested ones included, is passed through AddAnnotations together with the node it came from. Some
 * parts cannot fit into the single returned expression: the first part of a block, the later items
 * of a multi-expression, the operands dropped for a disallowed assignment or an unsupported
 * operator, and the extras from name translation. Those parts are added to ExtraExpressions
 * instead. PossibleParameters, and DefaultParameterMembers when IsStaticContextAllowed is set,
 * must be assigned before visiting, because both are read without null checks.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    /// <summary>
    /// Produces ExpressionSyntax for each binding node. Identifier resolution depends on the
    /// settable properties below, so they should be set before the first Visit call.
    /// </summary>
    public class BindingToRoslynTranslator : ExpresionTranslatorBase<ExpressionSyntax>
    {
        /// <summary>
        /// Used to build the member access on the default parameter for ordinary identifiers, and
        /// the expression that stands in for a void node.
        /// </summary>
        public ISyntaxGenerator SyntaxGenerator { get; }

        /// <summary>
        /// Gets or sets whether the binding can contain assignment expressions.
        /// </summary>
        public bool IsAssigmentAllowed { get; set; } = true;

        /// <summary>
        /// Determines whether the binding can access both static and non-static properties or only non-static properties.
        /// </summary>
        public bool IsStaticContextAllowed { get; set; }

        /// <summary>
        /// Gets or sets the name of the default parameter.
        /// </summary>
        public string DefaultParameter { get; set; } = "_this";

        /// <summary>
        /// Gets or sets the name of the default parameter members.
        /// </summary>
        public HashSet<string> DefaultParameterMembers { get; set; }

        /// <summary>
        /// Gets or sets list of identifiers that can be consider a parameter name.
        /// </summary>
        public ISet<string> PossibleParameters { get; set; }

        /// <summary>
        /// Only the generator is set here. PossibleParameters and DefaultParameterMembers stay null
        /// until a caller assigns them.
        /// </summary>
        public BindingToRoslynTranslator(ISyntaxGenerator syntaxGenerator) {
            SyntaxGenerator = syntaxGenerator;
        }
        /// <summary>
        /// A name counts as a keyword if the base class says so or if it is in PossibleParameters.
        /// Because of short-circuiting, PossibleParameters is only read when the base check returns
        /// false.
        /// </summary>
        protected override bool IsDotvvmKeywordCore(string identifierName)
        {
            return base.IsDotvvmKeywordCore(identifierName) || PossibleParameters.Contains(identifierName);
        }

        /// <summary>
        /// Every recursive translation goes through this override, so each syntax node is paired
        /// with the binding node it came from.
        /// </summary>
        public override ExpressionSyntax Visit(BindingParserNode node)
        {
            return AddAnnotations(base.Visit(node), node);
        }

        /// <summary>
        /// For "a; b" the translation of "a" goes into ExtraExpressions and the translation of "b"
        /// is the result. The first part is visited first, so the extras keep source order.
        /// </summary>
        protected override ExpressionSyntax VisitBlock(BlockBindingParserNode node)
        {
            ExtraExpressions.Add(Visit(node.FirstExpression));
            return Visit(node.SecondExpression);
        }

        protected override ExpressionSyntax VisitMultiExpression(MultiExpressionBindingParserNode node)
        {
            // The stack is built from the reversed list, so Pop returns the expressions in their
            // original order. For [a, b, c] the result is a, and b then c are added to
            // ExtraExpressions. An empty Expressions list makes the first Pop throw.
            var unprocessed = new Stack<BindingParserNode>(Enumerable.Reverse(node.Expressions));

            var parsed = Visit(unprocessed.Pop());

            while (unprocessed.Count != 0) {
                var expression = Visit(unprocessed.Pop());
                ExtraExpressions.Add(expression);
            }

            return parsed;
        }

        private ParameterSyntax VisitLambdaParameter(LambdaParameterBindingParserNode node)
        {
            // The parameter identifier comes from the same name translation used for member names,
            // so its extras and annotations are merged too.
            var parameter = SyntaxFactory.Parameter(TranslateSimpleName(node.Name as SimpleNameBindingParserNode).Identifier);
            if (node.Type != null)
            {
                // If the translated type is not a TypeSyntax, the parameter is left without a
                // type, which makes it implicitly typed.
                var type = Visit(node.Type) as TypeSyntax;
                if (type != null)
                    parameter = parameter.WithType(type);
            }
            return parameter;
        }

        protected override ExpressionSyntax VisitParenthesizedExpression(ParenthesizedExpressionBindingParserNode node)
        {
            return SyntaxFactory.ParenthesizedExpression(Visit(node.InnerExpression));
        }

        protected override ExpressionSyntax VisitLiteralExpression(LiteralExpressionBindingParserNode node)
        {
            // Null and the two booleans are checked before the type tests. Then string, char, int
            // and double map to typed literals. Any other value goes to the last branch, which
            // keeps the first token's raw text and passes the value as dynamic. That lets Roslyn
            // pick the Literal overload for the runtime type, so a long written as "5L" keeps its
            // suffix. A value with no matching overload throws at runtime.
            if (node.Value == null)
                return SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression, SyntaxFactory.Token(SyntaxKind.NullKeyword));
            else if (((object)true).Equals(node.Value))
                return SyntaxFactory.LiteralExpression(SyntaxKind.TrueLiteralExpression, SyntaxFactory.Token(SyntaxKind.TrueKeyword));
            else if (((object)false).Equals(node.Value))
                return SyntaxFactory.LiteralExpression(SyntaxKind.FalseLiteralExpression, SyntaxFactory.Token(SyntaxKind.FalseKeyword));
            else if (node.Value is string)
                return SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(node.Value as string));
            else if (node.Value is char)
                return SyntaxFactory.LiteralExpression(SyntaxKind.CharacterLiteralExpression, SyntaxFactory.Literal((char)node.Value));
            else if (node.Value is int)
                return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal((int)node.Value));
            else if (node.Value is double)
                return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal((double)node.Value));
            else return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(node.Tokens.First().Text, (dynamic)node.Value));
        }

        /// <summary>
        /// The member name goes through TranslateSimpleName rather than Visit, so it is never
        /// rewritten to a default-parameter access or a registry expression. It gets its own
        /// annotation from the member name node.
        /// </summary>
        protected override ExpressionSyntax VisitMemberAccess(MemberAccessBindingParserNode node)
        {
            return SyntaxFactory.MemberAccessExpression(
                SyntaxKind.SimpleMemberAccessExpression,
                Visit(node.TargetExpression),
                AddAnnotations(TranslateSimpleName(node.MemberNameExpression), node.MemberNameExpression));
        }

        /// <summary>
        /// Only one index argument is produced, taken from the single ArrayIndexExpression.
        /// </summary>
        protected override ExpressionSyntax VisitArrayAccess(ArrayAccessBindingParserNode node)
        {
            return SyntaxFactory.ElementAccessExpression(
                Visit(node.TargetExpression),
                SyntaxFactory.BracketedArgumentList(
                    SyntaxFactory.SeparatedList<ArgumentSyntax>(new[] {
                        SyntaxFactory.Argument(Visit(node.ArrayIndexExpression)) }
                    )));
        }

        /// <summary>
        /// Arguments are visited in source order, and each one becomes a plain argument with no
        /// name or ref modifier.
        /// </summary>
        protected override ExpressionSyntax VisitFunctionCall(FunctionCallBindingParserNode node)
        {
            return SyntaxFactory.InvocationExpression(Visit(node.TargetExpression),
                            SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList<ArgumentSyntax>(node.ArgumentExpressions.Select(t => SyntaxFactory.Argument(Visit(t))))));
        }

        protected override ExpressionSyntax VisitLambda(LambdaBindingParserNode node)
        {
            // The form is chosen by the first token. Without an opening parenthesis the lambda is
            // "x => body" and only the first parameter is used. Otherwise a parenthesized lambda
            // is built, even for zero or one parameter.
            bool simpleLambda = node.Tokens.First().Type != BindingTokenType.OpenParenthesis;
            // The Select is lazy, so parameters are translated only when First or AddRange
            // consumes them, after the decision on the lambda form.
            var parameterEnumerable =
                node.ParameterExpressions.Select(expr => VisitLambdaParameter(expr));
            if (simpleLambda)
            {
                // First throws if a simple lambda has no parameters.
                return SyntaxFactory.SimpleLambdaExpression(parameterEnumerable.First(), Visit(node.BodyExpression));
            }
            else
            {
                // SeparatedSyntaxList is immutable; AddRange returns a new list, which is passed
                // straight into ParameterList.
                var parameterList = new SeparatedSyntaxList<ParameterSyntax>();
                return SyntaxFactory.ParenthesizedLambdaExpression(
                    SyntaxFactory.ParameterList(parameterList.AddRange(parameterEnumerable)), Visit(node.BodyExpression)
                );   
            }
        }

        protected override ExpressionSyntax VisitTypeReference(TypeReferenceBindingParserNode node)
        {
            // Actual, nullable and array references are handled by wrapping the translated inner
            // type. Every other reference is treated as generic below.
            if (node is ActualTypeReferenceBindingParserNode actual)
            {
                return Visit(actual.Type);
            }
            else if (node is NullableTypeReferenceBindingParserNode nullable)
            {
                // For a nullable inner type of int, this gives the syntax "int?".
                return SyntaxFactory.NullableType(Visit(nullable.InnerType) as TypeSyntax);
            }
            else if (node is ArrayTypeReferenceBindingParserNode array)
            {
                return SyntaxFactory.ArrayType(Visit(array.ElementType) as TypeSyntax);
            }
            var generic = node as GenericTypeReferenceBindingParserNode;
            // The generic name is the display name of the type, and the arguments go into the
            // type argument list.
            var name = generic.Type.ToDisplayString();
            // Each type argument is translated recursively, so nested generic, array and nullable
            // arguments are supported.
            var arguments = generic.Arguments.Select(param => Visit(param) as TypeSyntax);
            SeparatedSyntaxList<TypeSyntax> list = new SeparatedSyntaxList<TypeSyntax>();
            // The translated arguments become the angle-bracket list attached to the display name.
            var args = SyntaxFactory.TypeArgumentList(list.AddRange(arguments));
            return SyntaxFactory.GenericName(SyntaxFactory.Identifier(name), args);
        }

        protected override ExpressionSyntax VisitInterpolatedStringExpression(InterpolatedStringBindingParserNode node)
        {
            var start = SyntaxFactory.Token(SyntaxKind.InterpolatedStringStartToken);
            var end = SyntaxFactory.Token(SyntaxKind.InterpolatedStringEndToken);

            // Format holds the literal text with numbered placeholders "{0}", "{1}" and so on,
            // matching Arguments by index.
            var format = node.Format;
            // The local iterator is consumed here by SyntaxFactory.List, so the whole format is
            // walked once at this point.
            var contents = SyntaxFactory.List(VisitArguments());

            IEnumerable<InterpolatedStringContentSyntax> VisitArguments()
            {
                // unprocessedStart is the index in format just past the last placeholder consumed.
                // Text before it has already been emitted.
                var unprocessedStart = 0;
                var argIndex = 0;
                while (argIndex < node.Arguments.Count)
                {
                    var placeholder = $"{{{argIndex}}}";
                    // IndexOf searches from the start of format, so it finds the first occurrence
                    // of each placeholder.
                    var nextPlaceholderIndex = format.IndexOf(placeholder);

                    // Worked example: format "a{0}b{1}" with two arguments. For {0}, the index is
                    // 1, the text "a" is emitted and unprocessedStart becomes 1 + 3 = 4. For {1},
                    // the index is 5, the text "b" is emitted and unprocessedStart becomes 5 + 3 =
                    // 8.
                    if (nextPlaceholderIndex - unprocessedStart > 0)
                    {
                        var len = nextPlaceholderIndex - unprocessedStart;
                        var text = format.Substring(unprocessedStart, len);
                        var textSyntax = SyntaxFactory.InterpolatedStringText()
                            .WithTextToken(SyntaxFactory.Token(SyntaxFactory.TriviaList(), SyntaxKind.InterpolatedStringTextToken, text, text, SyntaxFactory.TriviaList()));
                        yield return textSyntax;

                        unprocessedStart += len + placeholder.Length;
                    }
                    else if (nextPlaceholderIndex == unprocessedStart)
                    {
                        unprocessedStart += placeholder.Length;
                    }

                    // The brace tokens are built with empty trivia so that no whitespace appears
                    // inside the generated string.
                    var startBrace = SyntaxFactory.Token(SyntaxFactory.TriviaList(), SyntaxKind.OpenBraceToken, SyntaxFactory.TriviaList());
                    var endBrace = SyntaxFactory.Token(SyntaxFactory.TriviaList(), SyntaxKind.CloseBraceToken, SyntaxFactory.TriviaList());
                    var arg = node.Arguments[argIndex];

                    InterpolationFormatClauseSyntax formatClause = null;
                    // A formatted argument is unwrapped to its inner node, and a format clause is
                    // attached to its interpolation. The clause text is taken from formattedValue.Format.
                    if (arg is FormattedBindingParserNode formattedValue)
                    {
                        var colonToken = SyntaxFactory.Token(SyntaxKind.ColonToken);
                        arg = formattedValue.Node;
                        formatClause = SyntaxFactory.InterpolationFormatClause(colonToken)
                            .WithFormatStringToken(SyntaxFactory.Token(SyntaxFactory.TriviaList(), SyntaxKind.InterpolatedStringTextToken, formattedValue.Format, formattedValue.Format, SyntaxFactory.TriviaList()));
                    }
                    // Alignment is always null, so only the expression and an optional format
                    // clause appear in the interpolation.
                    yield return SyntaxFactory.Interpolation(startBrace, Visit(arg), null, formatClause, endBrace);
                    argIndex++;
                }

                // The text after the last placeholder is always emitted, even when it is empty.
                // With no arguments, the whole format becomes one text part.
                var last = format.Substring(unprocessedStart);
                yield return SyntaxFactory.InterpolatedStringText()
                            .WithTextToken(SyntaxFactory.Token(SyntaxFactory.TriviaList(), SyntaxKind.InterpolatedStringTextToken, last, last, SyntaxFactory.TriviaList()));
            }

            // The start token is the regular $" opener, so the contents are built as non-verbatim
            // text.
            return SyntaxFactory.InterpolatedStringExpression(start, contents, end);
        }

        protected override ExpressionSyntax VisitConditionalExpression(ConditionalExpressionBindingParserNode node)
        {
            return SyntaxFactory.ConditionalExpression(Visit(node.ConditionExpression), Visit(node.TrueExpression), Visit(node.FalseExpression));
        }

        protected override ExpressionSyntax VisitUnaryOperator(UnaryOperatorBindingParserNode node)
        {
            // Plus, minus and not map to prefix operators. An unsupported operator is dropped and
            // only its operand is translated. Any other operator throws.
            SyntaxKind syntaxKind;
            switch (node.Operator)
            {
                case BindingTokenType.AddOperator:
                    syntaxKind = SyntaxKind.UnaryPlusExpression;
                    break;
                case BindingTokenType.SubtractOperator:
                    syntaxKind = SyntaxKind.UnaryMinusExpression;
                    break;
                case BindingTokenType.NotOperator:
                    syntaxKind = SyntaxKind.LogicalNotExpression;
                    break;
                case BindingTokenType.UnsupportedOperator:
                    return Visit(node.InnerExpression);
                default:
                    throw new NotSupportedException();
            }
            return SyntaxFactory.PrefixUnaryExpression(syntaxKind, Visit(node.InnerExpression));
        }

        protected override ExpressionSyntax VisitBinaryOperator(BinaryOperatorBindingParserNode node)
        {
            // Logical and bitwise operators are kept apart: && and || become logical expressions,
            // while & and | become bitwise ones.
            SyntaxKind syntaxKind;
            switch (node.Operator)
            {
                case BindingTokenType.AddOperator:
                    syntaxKind = SyntaxKind.AddExpression;
                    break;
                case BindingTokenType.SubtractOperator:
                    syntaxKind = SyntaxKind.SubtractExpression;
                    break;
                case BindingTokenType.MultiplyOperator:
                    syntaxKind = SyntaxKind.MultiplyExpression;
                    break;
                case BindingTokenType.DivideOperator:
                    syntaxKind = SyntaxKind.DivideExpression;
                    break;
                case BindingTokenType.ModulusOperator:
                    syntaxKind = SyntaxKind.ModuloExpression;
                    break;
                case BindingTokenType.EqualsEqualsOperator:
                    syntaxKind = SyntaxKind.EqualsExpression;
                    break;
                case BindingTokenType.LessThanOperator:
                    syntaxKind = SyntaxKind.LessThanExpression;
                    break;
                case BindingTokenType.LessThanEqualsOperator:
                    syntaxKind = SyntaxKind.LessThanOrEqualExpression;
                    break;
                case BindingTokenType.GreaterThanOperator:
                    syntaxKind = SyntaxKind.GreaterThanExpression;
                    break;
                case BindingTokenType.GreaterThanEqualsOperator:
                    syntaxKind = SyntaxKind.GreaterThanOrEqualExpression;
                    break;
                case BindingTokenType.NotEqualsOperator:
                    syntaxKind = SyntaxKind.NotEqualsExpression;
                    break;
                case BindingTokenType.NullCoalescingOperator:
                    syntaxKind = SyntaxKind.CoalesceExpression;
                    break;
                case BindingTokenType.AndOperator:
                    syntaxKind = SyntaxKind.BitwiseAndExpression;
                    break;
                case BindingTokenType.AndAlsoOperator:
                    syntaxKind = SyntaxKind.LogicalAndExpression;
                    break;
                case BindingTokenType.OrOperator:
                    syntaxKind = SyntaxKind.BitwiseOrExpression;
                    break;
                case BindingTokenType.OrElseOperator:
                    syntaxKind = SyntaxKind.LogicalOrExpression;
                    break;
                default:
                    // None marks the operators that need the special handling below: assignment,
                    // unsupported and unknown.
                    syntaxKind = SyntaxKind.None;
                    break;
            }

            if (syntaxKind != SyntaxKind.None)
            {
                return SyntaxFactory.BinaryExpression(syntaxKind, Visit(node.FirstExpression), Visit(node.SecondExpression));
            }
            // Assignment is only produced when IsAssigmentAllowed is true. With the default of
            // true, "a = b" becomes a simple assignment.
            if (node.Operator == BindingTokenType.AssignOperator && IsAssigmentAllowed == true)
            {
                return SyntaxFactory.AssignmentExpression(SyntaxKind.SimpleAssignmentExpression, Visit(node.FirstExpression), Visit(node.SecondExpression));
            }
            // When assignment is not allowed, an error is recorded on the node. The right side is
            // still translated into ExtraExpressions and the left side becomes the result, so "a =
            // b" yields "a" with "b" kept as an extra.
            if (node.Operator == BindingTokenType.AssignOperator && IsAssigmentAllowed == false)
            {
                node.NodeErrors.Add("Assigment cannot be used in value bindings.");
                ExtraExpressions.Add(Visit(node.SecondExpression));
                return Visit(node.FirstExpression);
            }
            // Same split as a disallowed assignment, but no error is added to the node.
            if (node.Operator == BindingTokenType.UnsupportedOperator)
            {
                ExtraExpressions.Add(Visit(node.SecondExpression));
                return Visit(node.FirstExpression);
            }
            // This is reached only by operators that are not mapped above and are neither
            // assignment nor unsupported.
            throw new NotSupportedException("Unsupported operator in binding expression.");
        }

        /// <summary>
        /// Generic names share the identifier resolution used for simple names.
        /// </summary>
        protected override ExpressionSyntax VisitGenericName(GenericNameBindingParserNode node)
        {
            return VisitIdentifierName(node);
        }

        protected override ExpressionSyntax VisitSimpleName(SimpleNameBindingParserNode node)
        {
            return VisitIdentifierName(node);
        }

        /// <summary>
        /// A fresh NameTranslatorVisitor shares this translator's Registry. Its extras and
        /// annotation entries are copied into this translator's collections, so no output of the
        /// name translation is lost.
        /// </summary>
        private SimpleNameSyntax TranslateSimpleName(IdentifierNameBindingParserNode nameNode)
        {
            var nameTranslator = new NameTranslatorVisitor { Registry = Registry };
            var translatedName = nameTranslator.TranslateIdentifier(nameNode);
            nameTranslator.ExtraExpressions.ForEach(ExtraExpressions.Add);
            foreach (var anotation in nameTranslator.AnotationMap)
            {
                AnotationMap.Add(anotation.Key, anotation.Value);
            }
            return translatedName;
        }

        /// <summary>
        /// Every identifier is translated first, so its extras and annotations are merged whichever
        /// branch below is taken.
        /// </summary>
        private ExpressionSyntax VisitIdentifierName(IdentifierNameBindingParserNode node)
        {
            var simpleName = TranslateSimpleName(node);

            // With a static context, only names in DefaultParameterMembers are accessed through
            // DefaultParameter. Without one, every name not starting with "_" is. For example,
            // "Items" becomes a member access on "_this", while "_parent" falls through to the
            // registry lookup.
            if ((IsStaticContextAllowed && DefaultParameterMembers.Contains(node.Name))
                || (!IsStaticContextAllowed && !node.Name.StartsWith("_", StringComparison.Ordinal)))
            {
                return SyntaxGenerator.CreateSimpleMemberAccess(simpleName, DefaultParameter);
            }
            // If Registry has no expression for the name, the result is the bare translated name.
            var expression = Registry.GetExpression(node.Name);
            return expression ?? simpleName;
        }

        /// <summary>
        /// The void expression comes from SyntaxGenerator.
        /// </summary>
        protected override ExpressionSyntax VisitVoid(VoidBindingParserNode node)
        {
            return SyntaxGenerator.CreateVoidDefault();
        }
    }
}
