/*
 * Translates a parsed DotVVM binding expression tree into a Roslyn C# ExpressionSyntax by
 * overriding one visit method per binding node kind of the ExpresionTranslatorBase visitor. Most
 * nodes map one to one onto SyntaxFactory calls. Parts that cannot live in a single C# expression
 * are pushed into the inherited ExtraExpressions list rather than dropped: earlier block
 * statements, trailing multi-expressions, and operands of rejected or unsupported operators. Names
 * and type references go through a nested TypeOrNameTranslator that shares this translator's
 * Registry; its extra expressions and annotations are merged back into this instance. Bare
 * identifiers may be rewritten into member accesses on DefaultParameter, depending on
 * IsStaticContextAllowed.
 */
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using SyntaxFactory = Microsoft.CodeAnalysis.CSharp.SyntaxFactory;
using SyntaxKind = Microsoft.CodeAnalysis.CSharp.SyntaxKind;
using NetRoslyn = Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    /// <summary>
    /// Stateful visitor: one instance accumulates ExtraExpressions and AnotationMap entries across
    /// every node it visits, and the settings below are read during visiting, so they must be set
    /// before translation starts.
    /// </summary>
    public class BindingToRoslynTranslator : ExpresionTranslatorBase<NetRoslyn.ExpressionSyntax>
    {
        /// <summary>
        /// Name passed to SyntaxGenerator.CreateSimpleMemberAccess as the target when
        /// VisitIdentifierName decides a bare identifier is a member of the default parameter.
        /// </summary>
        public string DefaultParameter { get; set; } = "_this";
        /// <summary>
        /// Selects the rule in VisitIdentifierName: when true, only names listed in
        /// DefaultParameterMembers are prefixed; when false, every name not starting with an
        /// underscore is prefixed.
        /// </summary>
        public bool IsStaticContextAllowed { get; set; }
        /// <summary>
        /// Read only when IsStaticContextAllowed is true, and then it must be non-null or
        /// identifier translation throws.
        /// </summary>
        public HashSet<string> DefaultParameterMembers { get; set; }

        /// <summary>
        /// Builds the constructs this class does not assemble itself: object array initializers,
        /// the void default, and member access on the default parameter.
        /// </summary>
        public ISyntaxGenerator SyntaxGenerator { get; }

        /// <summary>
        /// When false, an assignment is recorded as an error on its node and only its left side
        /// becomes the result; see VisitBinaryOperator.
        /// </summary>
        public bool IsAssigmentAllowed { get; set; } = true;

        public BindingToRoslynTranslator(ISyntaxGenerator syntaxGenerator)
        {
            SyntaxGenerator = syntaxGenerator;
        }

        /// <summary>
        /// Extra names treated as DotVVM keywords; must be assigned before any keyword check, since
        /// Contains is called on it unconditionally.
        /// </summary>
        public ISet<string> PossibleParameters { get; set; }

        /// <summary>
        /// A name counts as a keyword if the base rule accepts it or it is one of
        /// PossibleParameters.
        /// </summary>
        protected override bool IsDotvvmKeywordCore(string identifierName)
        {
            return base.IsDotvvmKeywordCore(identifierName) ||
                PossibleParameters.Contains(identifierName);
        }

        /// <summary>
        /// The element type is always object, whatever the elements are, so a binding like [1, "a"]
        /// becomes an object array holding both translated items.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitArrayInitializer(ArrayInitializerExpression node)
        {
            var parameters = node.ElementInitializers.Select(Visit).ToArray();
            var firstItem =
                SyntaxFactory.PredefinedType(
                    SyntaxFactory.Token(
                        SyntaxKind.ObjectKeyword));
            return SyntaxGenerator.CreateArrayInitializer(
                firstItem,
                parameters
            );
        }

        /// <summary>
        /// A block "a; b" evaluates to b; a is kept in ExtraExpressions so it is still part of the
        /// generated output.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitBlock(BlockBindingParserNode node)
        {
            ExtraExpressions.Add(Visit(node.FirstExpression));
            return Visit(node.SecondExpression);
        }

        /// <summary>
        /// The stack is filled from the reversed list, so Pop yields elements in source order: for
        /// [a, b, c], a is returned and b then c are appended to ExtraExpressions. An empty
        /// Expressions list makes the first Pop throw InvalidOperationException.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitMultiExpression(MultiExpressionBindingParserNode node)
        {
            var stack = new Stack<BindingParserNode>(node.Expressions.Reverse());
            var expression = Visit(stack.Pop());
            while (stack.Count > 0)
            {
                var expr = Visit(stack.Pop());
                ExtraExpressions.Add(expr);
            }
            return expression;
        }

        protected override NetRoslyn.ExpressionSyntax VisitParenthesizedExpression(ParenthesizedExpressionBindingParserNode node)
        {
            return SyntaxFactory.ParenthesizedExpression(
                Visit(node.InnerExpression)
            );
        }

        /// <summary>
        /// Null, the two booleans, string, char, int and double get dedicated literal kinds;
        /// anything else falls through to the dynamic branch below.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitLiteralExpression(LiteralExpressionBindingParserNode node)
        {
            if (node.Value == null)
            {
                return SyntaxFactory.LiteralExpression(
                    SyntaxKind.NullLiteralExpression,
                    SyntaxFactory.Token(SyntaxKind.NullKeyword));
            }
            else if (Equals(node.Value, true))
            {
                return SyntaxFactory.LiteralExpression(
                    SyntaxKind.TrueLiteralExpression,
                    SyntaxFactory.Token(SyntaxKind.TrueKeyword));
            }
            else if (Equals(node.Value, false))
            {
                return SyntaxFactory.LiteralExpression(
                    SyntaxKind.FalseLiteralExpression,
                    SyntaxFactory.Token(SyntaxKind.FalseKeyword));
            }
            else if (node.Value is string)
            {
                return SyntaxFactory.LiteralExpression(
                    SyntaxKind.StringLiteralExpression,
                    SyntaxFactory.Literal(node.Value as string));
            }
            else if (node.Value is char)
            {
                return SyntaxFactory.LiteralExpression(
                    SyntaxKind.CharacterLiteralExpression,
                    SyntaxFactory.Literal((char) node.Value));
            }
            else if (node.Value is int)
            {
                return SyntaxFactory.LiteralExpression(
                    SyntaxKind.NumericLiteralExpression,
                    SyntaxFactory.Literal((int) node.Value));
            }
            else if (node.Value is double)
            {
                return SyntaxFactory.LiteralExpression(
                    SyntaxKind.NumericLiteralExpression,
                    SyntaxFactory.Literal((double) node.Value));
            }
            else
            {
                // Dynamic dispatch picks the SyntaxFactory.Literal(string, T) overload matching
                // the runtime type of the value, keeping the first token's source text as the
                // spelling; a value type with no such overload fails at run time with a binder
                // exception.
                dynamic tmp = SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression,
                    SyntaxFactory.Literal(node.Tokens.First().Text, (dynamic) node.Value));
                return tmp;
            }
        }

        /// <summary>
        /// If the member name does not translate to a SimpleNameSyntax, an empty identifier is
        /// substituted so a member access node is still produced; the name is annotated with its
        /// source node via AddAnnotations.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitMemberAccess(MemberAccessBindingParserNode node)
        {
            return SyntaxFactory.MemberAccessExpression(
                SyntaxKind.SimpleMemberAccessExpression,
                Visit(node.TargetExpression),
                AddAnnotations<NetRoslyn.SimpleNameSyntax>(
                    TranslateSimpleName(node.MemberNameExpression) as NetRoslyn.SimpleNameSyntax ?? SyntaxFactory.IdentifierName(""),
                    node.MemberNameExpression)
            );
        }

        /// <summary>
        /// The index becomes the single argument of a bracketed argument list, e.g. Items[i]
        /// becomes Items[i] with i translated recursively.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitArrayAccess(ArrayAccessBindingParserNode node)
        {
            return SyntaxFactory.ElementAccessExpression(
                Visit(node.TargetExpression),
                SyntaxFactory.BracketedArgumentList(
                    SyntaxFactory.SeparatedList<NetRoslyn.ArgumentSyntax>(new[] {
                        SyntaxFactory.Argument(
                            Visit(node.ArrayIndexExpression)
                        )
                    })
                )
            );
        }

        /// <summary>
        /// Arguments are visited in source order, so any extra expressions they produce are
        /// appended in that order too.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitFunctionCall(FunctionCallBindingParserNode node)
        {
            return SyntaxFactory.InvocationExpression(
                Visit(node.TargetExpression),
                SyntaxFactory.ArgumentList(
                    SyntaxFactory.SeparatedList<NetRoslyn.ArgumentSyntax>(
                        from t in node.ArgumentExpressions
                        select SyntaxFactory.Argument(Visit(t))
                    )
                )
            );
        }

        /// <summary>
        /// The simple form is chosen when the lambda does not start with an open parenthesis, e.g.
        /// "x =&gt; x.Name"; it uses only the first parameter. Otherwise all parameters go into a
        /// parenthesized list. parametersList is a lazy query, evaluated when the lambda node is
        /// built.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitLambda(LambdaBindingParserNode node)
        {
            bool isSimple = node.Tokens.First().Type != DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.OpenParenthesis;
            var parametersList = node.ParameterExpressions.Select(expr => this.VisitLambdaParameter(expr));
            return isSimple ?
                SyntaxFactory.SimpleLambdaExpression(
                    parameter: parametersList.First(),
                    body: Visit(node.BodyExpression)) as NetRoslyn.ExpressionSyntax :
                SyntaxFactory.ParenthesizedLambdaExpression(
                    parameterList: SyntaxFactory.ParameterList(new Microsoft.CodeAnalysis.SeparatedSyntaxList<NetRoslyn.ParameterSyntax>().AddRange(parametersList)),
                    body: Visit(node.BodyExpression));
        }

        /// <summary>
        /// A name that does not translate to a simple name yields an empty identifier. A declared
        /// type is applied only if its translation is a TypeSyntax; otherwise the parameter stays
        /// untyped.
        /// </summary>
        NetRoslyn.ParameterSyntax VisitLambdaParameter(LambdaParameterBindingParserNode node)
        {
            var parameter = SyntaxFactory.Parameter(
                (TranslateSimpleName(node.Name) as NetRoslyn.SimpleNameSyntax)?.Identifier ?? SyntaxFactory.Identifier(""));
            if (node.Type != null)
            {
                if (Visit(node.Type) is NetRoslyn.TypeSyntax type)
                {
                    parameter = parameter.WithType(type);
                }
            }
            return parameter;
        }

        /// <summary>
        /// The binding's format string holds numbered placeholders "{0}", "{1}", ...; the local
        /// iterator walks the arguments by index and emits the literal text before each
        /// placeholder, then an interpolation for the argument. Trace for "Hi {0}!" with one
        /// argument: "{0}" is found at 3, text "Hi " is emitted, unprocessedStart becomes 6, the
        /// interpolation follows, and finally "!" is emitted.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitInterpolatedStringExpression(InterpolatedStringBindingParserNode node)
        {
            var dollarToken = SyntaxFactory.Token(SyntaxKind.InterpolatedStringStartToken);
            var endToken = SyntaxFactory.Token(SyntaxKind.InterpolatedStringEndToken);
            var format = node.Format;
            IEnumerable<NetRoslyn.InterpolatedStringContentSyntax> toks()
            {
                int unprocessedStart = 0;
                for (var argIndex = 0; argIndex < node.Arguments.Count; argIndex++)
                {
                    var placeholder = $"{{{argIndex}}}";
                    // IndexOf searches from the start of the string, so only the first occurrence
                    // of each placeholder is located; a missing placeholder gives -1.
                    var nextPlaceholderIndex = format.IndexOf(placeholder);

                    // Text is emitted only when the placeholder lies beyond the current position,
                    // so a missing (-1) or already passed placeholder emits no text.
                    if (nextPlaceholderIndex - unprocessedStart > 0)
                    {
                        var length = nextPlaceholderIndex - unprocessedStart;
                        var unprocessed = format.Substring(unprocessedStart, length);
                        var content = SyntaxFactory.InterpolatedStringText()
                            .WithTextToken(SyntaxFactory.Token(SyntaxFactory.TriviaList(), SyntaxKind.InterpolatedStringTextToken, unprocessed, unprocessed, SyntaxFactory.TriviaList()));
                        yield return content;
                    }
                    // Keeps unprocessedStart from moving backwards; when the placeholder is
                    // missing the position stays put, yet the interpolation below is still
                    // emitted.
                    if (nextPlaceholderIndex >= unprocessedStart)
                    {
                        unprocessedStart = nextPlaceholderIndex + placeholder.Length;
                    }

                    var openBraceToken = SyntaxFactory.Token(SyntaxFactory.TriviaList(), SyntaxKind.OpenBraceToken, SyntaxFactory.TriviaList());
                    var closeBraceToken = SyntaxFactory.Token(SyntaxFactory.TriviaList(), SyntaxKind.CloseBraceToken, SyntaxFactory.TriviaList());
                    var arg = node.Arguments[argIndex];
                    NetRoslyn.InterpolationFormatClauseSyntax interpolationFormatClauseSyntax = null;
                    // A formatted argument is unwrapped to its inner node, and its format text
                    // becomes the format clause, e.g. Format "N2" yields {value:N2}.
                    if (arg is FormattedBindingParserNode formatedArg)
                    {
                        var colonToken = SyntaxFactory.Token(SyntaxKind.ColonToken);
                        arg = formatedArg.Node;
                        interpolationFormatClauseSyntax = SyntaxFactory.InterpolationFormatClause(
                            colonToken
                        ).WithFormatStringToken(
                            SyntaxFactory.Token(SyntaxFactory.TriviaList(), SyntaxKind.InterpolatedStringTextToken, formatedArg.Format, formatedArg.Format, SyntaxFactory.TriviaList()));
                    }
                    yield return SyntaxFactory.Interpolation(
                        openBraceToken,
                        Visit(arg),
                        alignmentClause: null,
                        interpolationFormatClauseSyntax,
                        closeBraceToken);
                }
                // The rest of the format after the last consumed placeholder is always emitted as
                // a text part, even when it is empty.
                string unembeddedText = format.Substring(unprocessedStart);
                yield return SyntaxFactory.InterpolatedStringText()
                    .WithTextToken(SyntaxFactory.Token(SyntaxFactory.TriviaList(), SyntaxKind.InterpolatedStringTextToken, unembeddedText, unembeddedText, SyntaxFactory.TriviaList()));
            }

            // create the InterpolatedStringExpressionSyntax 
            return SyntaxFactory.InterpolatedStringExpression(dollarToken, SyntaxFactory.List<NetRoslyn.InterpolatedStringContentSyntax>(toks()), endToken);
        }

        /// <summary>
        /// All three operands are translated recursively, in condition, true, false order.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitConditionalExpression(ConditionalExpressionBindingParserNode node)
        {
            return SyntaxFactory.ConditionalExpression(
                Visit(node.ConditionExpression),
                Visit(node.TrueExpression),
                Visit(node.FalseExpression)
            );
        }

        /// <summary>
        /// Only minus, plus and logical not map to C# prefix operators. An unsupported operator is
        /// dropped and the operand alone is returned so translation can continue; any other
        /// operator kind throws NotSupportedException.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitUnaryOperator(UnaryOperatorBindingParserNode node)
        {
            var op = default(SyntaxKind);
            switch (node.Operator)
            {
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.SubtractOperator:
                    op =  SyntaxKind.UnaryMinusExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.AddOperator:
                    op = SyntaxKind.UnaryPlusExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.NotOperator:
                    op = SyntaxKind.LogicalNotExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.UnsupportedOperator:
                    return Visit(node.InnerExpression);
                default:
                    throw new NotSupportedException();
            }
            return SyntaxFactory.PrefixUnaryExpression(
                op,
                Visit(node.InnerExpression)
            );
        }

        /// <summary>
        /// default(SyntaxKind) acts as the "not a plain binary operator" marker: every mapped case
        /// sets a real kind, while assignment and unsupported operators leave the marker and are
        /// handled after the switch. Single &amp; and | map to bitwise operators, &amp;&amp; and ||
        /// to logical ones.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitBinaryOperator(BinaryOperatorBindingParserNode node)
        {
            var op = default(SyntaxKind);
            switch (node.Operator)
            {
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.AddOperator:
                    op = SyntaxKind.AddExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.SubtractOperator:
                    op = SyntaxKind.SubtractExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.MultiplyOperator:
                    op = SyntaxKind.MultiplyExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.DivideOperator:
                    op = SyntaxKind.DivideExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.ModulusOperator:
                    op = SyntaxKind.ModuloExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.EqualsEqualsOperator:
                    op = SyntaxKind.EqualsExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.LessThanOperator:
                    op = SyntaxKind.LessThanExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.LessThanEqualsOperator:
                    op = SyntaxKind.LessThanOrEqualExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.GreaterThanOperator:
                    op = SyntaxKind.GreaterThanExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.GreaterThanEqualsOperator:
                    op = SyntaxKind.GreaterThanOrEqualExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.NotEqualsOperator:
                    op =  SyntaxKind.NotEqualsExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.NullCoalescingOperator:
                    op = SyntaxKind.CoalesceExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.AndOperator:
                    op = SyntaxKind.BitwiseAndExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.AndAlsoOperator:
                    op = SyntaxKind.LogicalAndExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.OrOperator:
                    op = SyntaxKind.BitwiseOrExpression;
                    break;
                case DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.OrElseOperator:
                    op = SyntaxKind.LogicalOrExpression;
                    break;
                default: 
                    op = default(SyntaxKind);
                    break;

            }
            // Operands are visited left then right, so extra expressions from the left operand are
            // recorded first.
            if (op != default(SyntaxKind))
            {
                return SyntaxFactory.BinaryExpression(
                    op,
                    Visit(node.FirstExpression),
                    Visit(node.SecondExpression));
            }
            // Only reached for operators without a mapped kind, so assignment is the first special
            // case checked.
            if (node.Operator == DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.AssignOperator && IsAssigmentAllowed)
            {
                return SyntaxFactory.AssignmentExpression(
                    SyntaxKind.SimpleAssignmentExpression,
                    Visit(node.FirstExpression),
                    Visit(node.SecondExpression)
                );
            }
            else if (node.Operator == DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.AssignOperator && !IsAssigmentAllowed)
            {
                // The error stays on the binding node; the right side is visited first and kept in
                // ExtraExpressions, and the left side is returned, so "A = B" yields A with B as
                // an extra expression.
                node.NodeErrors.Add("Assigment cannot be used in value bindings.");
                ExtraExpressions.Add(Visit(node.SecondExpression));
                return Visit(node.FirstExpression);
            }
            else if (node.Operator == DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.UnsupportedOperator)
            {
                // Same shape as the rejected assignment but without adding an error: the right
                // operand becomes an extra expression and the left operand is the result.
                this.ExtraExpressions.Add(this.Visit(node.SecondExpression));
                return this.Visit(node.FirstExpression);
            }
            else
            {
                // Reached only for an operator kind that is neither mapped, assignment, nor
                // unsupported.
                throw new NotSupportedException("Unsupported operator in binding expression.");
            }
        }

        /// <summary>
        /// The void node's C# form comes entirely from the syntax generator.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitVoid(VoidBindingParserNode node)
        {
            return SyntaxGenerator.CreateVoidDefault();
        }

        protected override NetRoslyn.ExpressionSyntax VisitTypeReference(TypeReferenceBindingParserNode node)
        {
            return this.TranslateTypeReference(node);
        }

        /// <summary>
        /// Generic names share the identifier path, so they get the same default-parameter
        /// rewriting as simple names.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitGenericName(GenericNameBindingParserNode node)
        {
            return this.VisitIdentifierName(node);
        }

        protected override NetRoslyn.ExpressionSyntax VisitSimpleName(SimpleNameBindingParserNode node)
        {
            return this.VisitIdentifierName(node);
        }

        /// <summary>
        /// The name is translated first in every case, so its extra expressions and annotations are
        /// merged even when the result is replaced. With IsStaticContextAllowed false, "Name"
        /// becomes a member access on DefaultParameter while "_parent" is left alone; with it true,
        /// only names in DefaultParameterMembers are rewritten.
        /// </summary>
        private NetRoslyn.ExpressionSyntax VisitIdentifierName(IdentifierNameBindingParserNode node)
        {
            NetRoslyn.NameSyntax translated = this.TranslateSimpleName(node);

            if (this.IsStaticContextAllowed ? this.DefaultParameterMembers.Contains(node.Name) : !node.Name.StartsWith("_", StringComparison.Ordinal))
            {
                return SyntaxGenerator.CreateSimpleMemberAccess(
                    translated as NetRoslyn.SimpleNameSyntax ?? SyntaxFactory.IdentifierName(""),
                    this.DefaultParameter);
            }
            else
            {
                // A registry alias for the name takes priority over the plain translated name; the
                // translation is used only when GetExpression returns null.
                return this.Registry.GetExpression(node.Name) ?? translated;
            }
        }

        /// <summary>
        /// Looks up the shared default alias registry, not this instance's Registry, and throws
        /// NotSupportedException for a name it does not know.
        /// </summary>
        protected override NetRoslyn.ExpressionSyntax VisitPredefinedTypeName(PredefinedTypeBindingParserNode node)
        {
            return IdentifierAliasRegistry.Default.GetExpression(node.Name) ??
                throw new NotSupportedException($"Predefined type {node.Name} is not supported!");
            
        }

        /// <summary>
        /// A fresh TypeOrNameTranslator sharing this Registry does the work; its ExtraExpressions
        /// and AnotationMap entries are then copied into this translator so nothing produced during
        /// name translation is lost. The cast requires the nested translator to return a
        /// NameSyntax.
        /// </summary>
        protected NetRoslyn.NameSyntax TranslateSimpleName(IdentifierNameBindingParserNode nameNode)
        {
            var translator = new TypeOrNameTranslator() { Registry = this.Registry };
            var expression = (NetRoslyn.NameSyntax)translator.Translate(nameNode);
            translator.ExtraExpressions.ForEach(ExtraExpressions.Add);
            foreach (var anotation in translator.AnotationMap)
            {
                AnotationMap.Add(anotation.Key, anotation.Value);
            }
            return expression;
        }

        /// <summary>
        /// Mirrors TranslateSimpleName for type references, visiting the node instead of calling
        /// Translate and requiring a TypeSyntax result before merging extras and annotations.
        /// </summary>
        protected NetRoslyn.TypeSyntax TranslateTypeReference(TypeReferenceBindingParserNode typeReference)
        {
            var translator = new TypeOrNameTranslator() { Registry = this.Registry };
            var expression = (NetRoslyn.TypeSyntax)translator.Visit(typeReference);
            translator.ExtraExpressions.ForEach(ExtraExpressions.Add);
            foreach (var anotation in translator.AnotationMap)
            {
                AnotationMap.Add(anotation.Key, anotation.Value);
            }
            return expression;
        }
    }
}
