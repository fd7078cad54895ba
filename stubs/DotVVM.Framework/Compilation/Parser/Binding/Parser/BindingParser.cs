// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;

namespace DotVVM.Framework.Compilation.Parser.Binding.Parser
{
    /// <summary>
    /// Recursive-descent parser of binding expressions and directive values over the tokens of
    /// <see cref="BindingTokenizer"/>. It never throws on bad input: missing parts become
    /// zero-length nodes and the problems are written to <see cref="BindingParserNode.NodeErrors"/>.
    /// The node returned by a <c>Read*</c> method covers all tokens (whitespace included).
    /// </summary>
    public class BindingParser
    {
        private static readonly HashSet<string> PredefinedTypeNames = new HashSet<string>
        {
            "object", "bool", "byte", "char", "short", "int", "long", "ushort", "uint", "ulong", "decimal", "double", "float", "string"
        };

        /// <summary>Tokens that may follow type arguments of a generic name inside an expression.</summary>
        private static readonly HashSet<BindingTokenType> GenericNameFollowers = new HashSet<BindingTokenType>
        {
            BindingTokenType.OpenParenthesis, BindingTokenType.CloseParenthesis, BindingTokenType.CloseArrayBrace,
            BindingTokenType.OpenArrayBrace, BindingTokenType.CloseCurlyBrace, BindingTokenType.Dot, BindingTokenType.Comma,
            BindingTokenType.Semicolon, BindingTokenType.ColonOperator, BindingTokenType.QuestionMarkOperator,
            BindingTokenType.EqualsEqualsOperator, BindingTokenType.NotEqualsOperator, BindingTokenType.OrElseOperator,
            BindingTokenType.AndAlsoOperator, BindingTokenType.OrOperator, BindingTokenType.AndOperator
        };

        private static readonly HashSet<BindingTokenType> ExpressionStarts = new HashSet<BindingTokenType>
        {
            BindingTokenType.Identifier, BindingTokenType.NumberLiteral, BindingTokenType.StringLiteralToken,
            BindingTokenType.InterpolatedStringToken, BindingTokenType.OpenParenthesis, BindingTokenType.OpenArrayBrace,
            BindingTokenType.NotOperator, BindingTokenType.SubtractOperator, BindingTokenType.AddOperator, BindingTokenType.UnsupportedOperator
        };

        private int index;

        /// <summary>Position used for nodes without tokens when there are no tokens at all.</summary>
        private int emptyOffset;

        public List<BindingToken> Tokens { get; set; } = new List<BindingToken>();

        #region entry points

        /// <summary>Reads a binding value: one expression, or expressions joined by ';'.</summary>
        public BindingParserNode ReadMultiExpression()
        {
            index = 0;
            if (PeekType() == null)
                return Root(new VoidBindingParserNode());

            var expressions = new List<BindingParserNode> { ReadBlockExpression() };
            while (PeekType() != null)
            {
                var start = index;
                if (ExpressionStarts.Contains(Tokens[index].Type))
                {
                    var expression = ReadBlockExpression();
                    expression.NodeErrors.Add("Unexpected expression, an operator or the end of the binding was expected.");
                    expressions.Add(expression);
                }
                if (index == start)
                {
                    index++;
                    var unexpected = Create(new VoidBindingParserNode(), start);
                    unexpected.NodeErrors.Add($"Unexpected '{Tokens[start].Text}'.");
                    expressions.Add(unexpected);
                }
            }
            return Root(expressions.Count == 1 ? expressions[0] : Create(new MultiExpressionBindingParserNode(expressions), 0));
        }

        /// <summary>Reads the type of a <c>@viewModel</c> / <c>@baseType</c> directive: <c>Namespace.Type[, Assembly]</c>.</summary>
        public BindingParserNode ReadDirectiveTypeName()
        {
            index = 0;
            var node = ReadNamespaceOrTypeName();
            if (PeekType() == BindingTokenType.Comma)
            {
                index++;
                node = Create(new AssemblyQualifiedNameBindingParserNode(node, ReadAssemblyName()), 0);
            }
            return Root(ReportRest(node));
        }

        /// <summary>Reads a <c>@import</c> / <c>@service</c> value: <c>Namespace.Name</c> or <c>alias = Namespace.Name</c> (an assignment).</summary>
        public BindingParserNode ReadImportDirectiveValue()
        {
            index = 0;
            BindingParserNode node;
            SkipWhiteSpace();
            if (Peek()?.Type == BindingTokenType.Identifier && PeekTypeAfter(index + 1) == BindingTokenType.AssignOperator)
            {
                var alias = ReadSimpleName();
                PeekType();
                index++; // =
                node = Create(new BinaryOperatorBindingParserNode(alias, ReadNamespaceOrTypeName(), BindingTokenType.AssignOperator), 0);
            }
            else
            {
                node = ReadNamespaceOrTypeName();
            }
            return Root(ReportRest(node));
        }

        /// <summary>Reads a <c>@property</c> value: <c>Type Name [= initializer][, Attribute.Property = value]…</c>.</summary>
        public BindingParserNode ReadPropertyDirectiveValue()
        {
            index = 0;
            var type = ReadTypeReference(false);
            SkipWhiteSpace();
            SimpleNameBindingParserNode name;
            if (Peek()?.Type == BindingTokenType.Identifier)
            {
                name = ReadSimpleName();
            }
            else
            {
                name = Create(new SimpleNameBindingParserNode(""), index);
                name.NodeErrors.Add("The property name is missing.");
            }

            BindingParserNode initializer = null;
            if (PeekType() == BindingTokenType.AssignOperator)
            {
                index++;
                initializer = ReadExpression();
            }
            var attributes = new List<BindingParserNode>();
            while (PeekType() == BindingTokenType.Comma)
            {
                index++;
                attributes.Add(ReadExpression());
            }
            return Root(ReportRest(Create(new PropertyDeclarationBindingParserNode(type, name, initializer, attributes), 0)));
        }

        #endregion

        #region helpers

        private BindingToken Peek() => index < Tokens.Count ? Tokens[index] : null;

        private void SkipWhiteSpace()
        {
            while (index < Tokens.Count && Tokens[index].Type == BindingTokenType.WhiteSpace) index++;
        }

        /// <summary>Skips whitespace and returns the type of the next token, null at the end.</summary>
        private BindingTokenType? PeekType()
        {
            SkipWhiteSpace();
            return index < Tokens.Count ? Tokens[index].Type : (BindingTokenType?)null;
        }

        private BindingTokenType? PeekTypeAfter(int i)
        {
            while (i < Tokens.Count && Tokens[i].Type == BindingTokenType.WhiteSpace) i++;
            return i < Tokens.Count ? Tokens[i].Type : (BindingTokenType?)null;
        }

        /// <summary>Gives the node the tokens from <paramref name="start"/> to <paramref name="end"/> (default: the current index), without whitespace at either end.</summary>
        private T Create<T>(T node, int start, int end = -1) where T : BindingParserNode
        {
            if (end < 0) end = index;
            var s = start;
            while (s < end && Tokens[s].Type == BindingTokenType.WhiteSpace) s++;
            var e = end;
            while (e > s && Tokens[e - 1].Type == BindingTokenType.WhiteSpace) e--;
            node.Tokens.AddRange(Tokens.GetRange(s, e - s));
            if (e == s)
                node.SetEmptyPosition(PositionAt(s));
            return node;
        }

        private int PositionAt(int tokenIndex)
        {
            if (tokenIndex < Tokens.Count) return Tokens[tokenIndex].StartPosition;
            return Tokens.Count > 0 ? Tokens[Tokens.Count - 1].EndPosition : emptyOffset;
        }

        private BindingParserNode Root(BindingParserNode node)
        {
            if (Tokens.Count > 0)
            {
                node.Tokens.Clear();
                node.Tokens.AddRange(Tokens);
            }
            else
            {
                node.SetEmptyPosition(emptyOffset);
            }
            return node;
        }

        private BindingParserNode ReportRest(BindingParserNode node)
        {
            if (PeekType() != null)
            {
                node.NodeErrors.Add($"Unexpected '{string.Concat(Tokens.Skip(index).Select(t => t.Text)).Trim()}'.");
                index = Tokens.Count;
            }
            return node;
        }

        private BindingParserNode Missing(string error)
        {
            SkipWhiteSpace();
            var node = Create(new SimpleNameBindingParserNode(""), index);
            node.NodeErrors.Add(error);
            return node;
        }

        private SimpleNameBindingParserNode ReadSimpleName()
        {
            SkipWhiteSpace();
            var start = index++;
            return Create(new SimpleNameBindingParserNode(Tokens[start].Text), start);
        }

        #endregion

        #region expressions

        private BindingParserNode ReadBlockExpression()
        {
            SkipWhiteSpace();
            var start = index;
            var first = ReadExpression();
            if (PeekType() != BindingTokenType.Semicolon)
                return first;
            index++;
            var second = PeekType() == null ? Create(new VoidBindingParserNode(), index) : ReadBlockExpression();
            return Create(new BlockBindingParserNode(first, second), start);
        }

        private BindingParserNode ReadExpression()
        {
            SkipWhiteSpace();
            var start = index;
            var token = Peek();
            if (token?.Type == BindingTokenType.Identifier && PeekTypeAfter(index + 1) == BindingTokenType.LambdaOperator)
            {
                var name = ReadSimpleName();
                var parameter = Create(new LambdaParameterBindingParserNode(null, name), start);
                PeekType();
                index++; // =>
                var body = ReadExpression();
                return Create(new LambdaBindingParserNode(new List<LambdaParameterBindingParserNode> { parameter }, body), start);
            }
            if (token?.Type == BindingTokenType.OpenParenthesis)
            {
                var lambda = TryReadParenthesizedLambda();
                if (lambda != null)
                    return lambda;
            }
            return ReadAssignment();
        }

        private BindingParserNode TryReadParenthesizedLambda()
        {
            var start = index;
            index++; // (
            var parameters = new List<LambdaParameterBindingParserNode>();
            if (PeekType() != BindingTokenType.CloseParenthesis)
            {
                while (true)
                {
                    SkipWhiteSpace();
                    var parameterStart = index;
                    if (Peek()?.Type != BindingTokenType.Identifier)
                        return Fail();
                    TypeReferenceBindingParserNode type = null;
                    if (PeekTypeAfter(index + 1) != BindingTokenType.Comma && PeekTypeAfter(index + 1) != BindingTokenType.CloseParenthesis)
                    {
                        type = ReadTypeReference(true);
                        if (type == null || PeekType() != BindingTokenType.Identifier)
                            return Fail();
                    }
                    var name = ReadSimpleName();
                    parameters.Add(Create(new LambdaParameterBindingParserNode(type, name), parameterStart));
                    if (PeekType() == BindingTokenType.Comma)
                    {
                        index++;
                        continue;
                    }
                    break;
                }
            }
            if (PeekType() != BindingTokenType.CloseParenthesis)
                return Fail();
            index++;
            if (PeekType() != BindingTokenType.LambdaOperator)
                return Fail();
            index++;
            var body = ReadExpression();
            return Create(new LambdaBindingParserNode(parameters, body), start);

            BindingParserNode Fail()
            {
                index = start;
                return null;
            }
        }

        private BindingParserNode ReadAssignment()
        {
            SkipWhiteSpace();
            var start = index;
            var left = ReadConditional();
            if (PeekType() != BindingTokenType.AssignOperator)
                return left;
            index++;
            var right = ReadExpression();
            return Create(new BinaryOperatorBindingParserNode(left, right, BindingTokenType.AssignOperator), start);
        }

        private BindingParserNode ReadConditional()
        {
            SkipWhiteSpace();
            var start = index;
            var condition = ReadBinary(0);
            if (PeekType() != BindingTokenType.QuestionMarkOperator)
                return condition;
            index++;
            var trueExpression = ReadExpression();
            BindingParserNode falseExpression;
            string error = null;
            if (PeekType() == BindingTokenType.ColonOperator)
            {
                index++;
                falseExpression = ReadExpression();
            }
            else
            {
                falseExpression = Create(new SimpleNameBindingParserNode(""), index);
                error = "The conditional operator is missing ':'.";
            }
            var node = Create(new ConditionalExpressionBindingParserNode(condition, trueExpression, falseExpression), start);
            if (error != null) node.NodeErrors.Add(error);
            return node;
        }

        private static readonly BindingTokenType[][] BinaryLevels =
        {
            new[] { BindingTokenType.NullCoalescingOperator },
            new[] { BindingTokenType.OrElseOperator },
            new[] { BindingTokenType.AndAlsoOperator },
            new[] { BindingTokenType.OrOperator, BindingTokenType.UnsupportedOperator },
            new[] { BindingTokenType.AndOperator },
            new[] { BindingTokenType.EqualsEqualsOperator, BindingTokenType.NotEqualsOperator },
            new[] { BindingTokenType.LessThanOperator, BindingTokenType.GreaterThanOperator, BindingTokenType.LessThanEqualsOperator, BindingTokenType.GreaterThanEqualsOperator },
            new[] { BindingTokenType.AddOperator, BindingTokenType.SubtractOperator },
            new[] { BindingTokenType.MultiplyOperator, BindingTokenType.DivideOperator, BindingTokenType.ModulusOperator }
        };

        private BindingParserNode ReadBinary(int level)
        {
            if (level >= BinaryLevels.Length)
                return ReadUnary();
            SkipWhiteSpace();
            var start = index;
            var left = ReadBinary(level + 1);
            while (PeekType() is BindingTokenType type && BinaryLevels[level].Contains(type))
            {
                index++;
                var right = ReadBinary(level + 1);
                left = Create(new BinaryOperatorBindingParserNode(left, right, type), start);
            }
            return left;
        }

        private BindingParserNode ReadUnary()
        {
            SkipWhiteSpace();
            var start = index;
            var type = PeekType();
            if (type == BindingTokenType.NotOperator || type == BindingTokenType.SubtractOperator
                || type == BindingTokenType.AddOperator || type == BindingTokenType.UnsupportedOperator)
            {
                index++;
                var inner = ReadUnary();
                return Create(new UnaryOperatorBindingParserNode(inner, type.Value), start);
            }
            return ReadPostfix();
        }

        private BindingParserNode ReadPostfix()
        {
            SkipWhiteSpace();
            var start = index;
            var node = ReadPrimary();
            while (true)
            {
                var type = PeekType();
                if (type == BindingTokenType.Dot)
                {
                    index++;
                    node = Create(new MemberAccessBindingParserNode(node, ReadIdentifierName(true)), start);
                }
                else if (type == BindingTokenType.OpenParenthesis)
                {
                    index++;
                    var (arguments, closed) = ReadList(BindingTokenType.CloseParenthesis);
                    node = Create(new FunctionCallBindingParserNode(node, arguments), start);
                    if (!closed) node.NodeErrors.Add("The method call is missing ')'.");
                }
                else if (type == BindingTokenType.OpenArrayBrace)
                {
                    index++;
                    var indexExpression = ReadExpression();
                    var closed = PeekType() == BindingTokenType.CloseArrayBrace;
                    if (closed) index++;
                    node = Create(new ArrayAccessBindingParserNode(node, indexExpression), start);
                    if (!closed) node.NodeErrors.Add("The indexer is missing ']'.");
                }
                else
                {
                    return node;
                }
            }
        }

        private (List<BindingParserNode> items, bool closed) ReadList(BindingTokenType closingType)
        {
            var items = new List<BindingParserNode>();
            if (PeekType() == closingType)
            {
                index++;
                return (items, true);
            }
            while (true)
            {
                items.Add(ReadExpression());
                var type = PeekType();
                if (type == BindingTokenType.Comma)
                {
                    index++;
                    continue;
                }
                if (type == closingType)
                {
                    index++;
                    return (items, true);
                }
                return (items, false);
            }
        }

        private BindingParserNode ReadPrimary()
        {
            SkipWhiteSpace();
            var start = index;
            var token = Peek();
            if (token == null)
                return Missing("An expression was expected.");

            switch (token.Type)
            {
                case BindingTokenType.Identifier:
                    switch (token.Text)
                    {
                        case "true": index++; return Create(new LiteralExpressionBindingParserNode(true), start);
                        case "false": index++; return Create(new LiteralExpressionBindingParserNode(false), start);
                        case "null": index++; return Create(new LiteralExpressionBindingParserNode(null), start);
                    }
                    if (PredefinedTypeNames.Contains(token.Text))
                    {
                        index++;
                        return Create(new PredefinedTypeBindingParserNode(token.Text), start);
                    }
                    return ReadIdentifierName(true);

                case BindingTokenType.NumberLiteral:
                    {
                        index++;
                        var value = ParseNumber(token.Text, out var error);
                        var node = Create(new LiteralExpressionBindingParserNode(value), start);
                        if (error != null) node.NodeErrors.Add(error);
                        return node;
                    }

                case BindingTokenType.StringLiteralToken:
                    {
                        index++;
                        var closed = token.Length >= 2 && token.Text[token.Length - 1] == token.Text[0];
                        var content = token.Text.Substring(1, Math.Max(0, token.Length - (closed ? 2 : 1)));
                        var node = Create(new LiteralExpressionBindingParserNode(Unescape(content)), start);
                        if (!closed) node.NodeErrors.Add("The string literal is not closed.");
                        return node;
                    }

                case BindingTokenType.InterpolatedStringToken:
                    index++;
                    return ReadInterpolatedString(token, start);

                case BindingTokenType.OpenParenthesis:
                    {
                        index++;
                        var inner = ReadExpression();
                        var closed = PeekType() == BindingTokenType.CloseParenthesis;
                        if (closed) index++;
                        var node = Create(new ParenthesizedExpressionBindingParserNode(inner), start);
                        if (!closed) node.NodeErrors.Add("The expression is missing ')'.");
                        return node;
                    }

                case BindingTokenType.OpenArrayBrace:
                    {
                        index++;
                        var (items, closed) = ReadList(BindingTokenType.CloseArrayBrace);
                        var node = Create(new ArrayInitializerExpression(items), start);
                        if (!closed) node.NodeErrors.Add("The array is missing ']'.");
                        return node;
                    }

                default:
                    return Missing($"An expression was expected, found '{token.Text}'.");
            }
        }

        /// <summary>Reads a simple or generic name; a missing name is a zero-length simple name with an error.</summary>
        private IdentifierNameBindingParserNode ReadIdentifierName(bool inExpression)
        {
            SkipWhiteSpace();
            var start = index;
            if (Peek()?.Type != BindingTokenType.Identifier)
            {
                var missing = Create(new SimpleNameBindingParserNode(""), start);
                missing.NodeErrors.Add("An identifier was expected.");
                return missing;
            }
            var name = Tokens[index++].Text;
            var typeArguments = TryReadTypeArguments(inExpression);
            if (typeArguments != null)
                return Create(new GenericNameBindingParserNode(name, typeArguments), start);
            return Create(new SimpleNameBindingParserNode(name), start);
        }

        private List<TypeReferenceBindingParserNode> TryReadTypeArguments(bool inExpression)
        {
            var start = index;
            if (PeekType() != BindingTokenType.LessThanOperator)
            {
                index = start;
                return null;
            }
            index++;
            var arguments = new List<TypeReferenceBindingParserNode>();
            while (true)
            {
                var argument = ReadTypeReference(true);
                if (argument == null)
                    return Fail();
                arguments.Add(argument);
                var type = PeekType();
                if (type == BindingTokenType.Comma)
                {
                    index++;
                    continue;
                }
                if (type == BindingTokenType.GreaterThanOperator)
                {
                    index++;
                    break;
                }
                return Fail();
            }
            if (inExpression)
            {
                var afterEnd = index;
                var follower = PeekType();
                index = afterEnd;
                if (follower != null && !GenericNameFollowers.Contains(follower.Value))
                    return Fail();
            }
            return arguments;

            List<TypeReferenceBindingParserNode> Fail()
            {
                index = start;
                return null;
            }
        }

        private BindingParserNode ReadInterpolatedString(BindingToken token, int start)
        {
            var text = token.Text;
            var quote = text[1];
            var closed = text.Length >= 3 && text[text.Length - 1] == quote;
            var bodyEnd = closed ? text.Length - 1 : text.Length;
            var format = new StringBuilder();
            var arguments = new List<BindingParserNode>();
            var errors = new List<string>();
            if (!closed) errors.Add("The interpolated string is not closed.");

            var i = 2;
            while (i < bodyEnd)
            {
                var c = text[i];
                if ((c == '{' || c == '}') && i + 1 < bodyEnd && text[i + 1] == c)
                {
                    format.Append(c).Append(c);
                    i += 2;
                    continue;
                }
                if (c != '{')
                {
                    format.Append(c);
                    i++;
                    continue;
                }

                // {expression[:format]}
                var expressionStart = i + 1;
                var depth = 0;
                var colon = -1;
                var j = expressionStart;
                for (; j < bodyEnd; j++)
                {
                    var ch = text[j];
                    if (ch == '"' || ch == '\'')
                    {
                        var k = j + 1;
                        while (k < bodyEnd && text[k] != ch) { if (text[k] == '\\') k++; k++; }
                        j = k;
                        continue;
                    }
                    if (ch == '(' || ch == '[' || ch == '{') depth++;
                    else if ((ch == ')' || ch == ']') && depth > 0) depth--;
                    else if (ch == '}') { if (depth == 0) break; depth--; }
                    else if (ch == ':' && depth == 0 && colon < 0) colon = j;
                }
                var expressionEnd = colon >= 0 ? colon : Math.Min(j, bodyEnd);
                var argument = ParseNested(text.Substring(expressionStart, expressionEnd - expressionStart), token.StartPosition + expressionStart);
                if (colon >= 0)
                {
                    var formatted = new FormattedBindingParserNode(argument, text.Substring(colon + 1, Math.Min(j, bodyEnd) - colon - 1));
                    formatted.Tokens.AddRange(argument.Tokens);
                    formatted.SetEmptyPosition(argument.StartPosition);
                    argument = formatted;
                }
                format.Append('{').Append(arguments.Count).Append('}');
                arguments.Add(argument);
                if (j >= bodyEnd)
                {
                    errors.Add("The interpolation is missing '}'.");
                    break;
                }
                i = j + 1;
            }

            var node = Create(new InterpolatedStringBindingParserNode(format.ToString(), arguments), start);
            node.NodeErrors.AddRange(errors);
            return node;
        }

        private static BindingParserNode ParseNested(string expression, int offset)
        {
            var tokenizer = new BindingTokenizer();
            tokenizer.Tokenize(expression);
            foreach (var t in tokenizer.Tokens)
                t.StartPosition += offset;
            var parser = new BindingParser { Tokens = tokenizer.Tokens, emptyOffset = offset };
            var node = parser.ReadMultiExpression();
            if (node is VoidBindingParserNode)
                node.NodeErrors.Add("The interpolation is empty.");
            return node;
        }

        #endregion

        #region names and types

        /// <summary>Reads <c>A.B.C</c> (segments may have type arguments) as simple names and member accesses.</summary>
        private BindingParserNode ReadNamespaceOrTypeName()
        {
            SkipWhiteSpace();
            var start = index;
            BindingParserNode node = ReadIdentifierName(false);
            while (PeekType() == BindingTokenType.Dot)
            {
                index++;
                node = Create(new MemberAccessBindingParserNode(node, ReadIdentifierName(false)), start);
            }
            return node;
        }

        private BindingParserNode ReadAssemblyName()
        {
            SkipWhiteSpace();
            var start = index;
            index = Tokens.Count;
            var name = new SimpleNameBindingParserNode(string.Concat(Tokens.Skip(start).Select(t => t.Text)).Trim());
            Create(name, start);
            if (name.Name.Length == 0)
                name.NodeErrors.Add("The assembly name is missing.");
            return name;
        }

        /// <summary>
        /// Reads a type: a predefined type or a (dotted, possibly generic) name, followed by
        /// <c>?</c> and <c>[]</c>. With <paramref name="speculative"/> it returns null instead of
        /// reporting a missing type.
        /// </summary>
        private TypeReferenceBindingParserNode ReadTypeReference(bool speculative)
        {
            SkipWhiteSpace();
            var start = index;
            var token = Peek();
            TypeReferenceBindingParserNode type;
            if (token?.Type != BindingTokenType.Identifier)
            {
                if (speculative)
                    return null;
                var missing = Create(new SimpleNameBindingParserNode(""), start);
                type = Create(new ActualTypeReferenceBindingParserNode(missing), start);
                type.NodeErrors.Add("A type name was expected.");
                return type;
            }

            if (PredefinedTypeNames.Contains(token.Text))
            {
                index++;
                type = Create(new PredefinedTypeBindingParserNode(token.Text), start);
            }
            else
            {
                BindingParserNode name = null;
                while (true)
                {
                    SkipWhiteSpace();
                    var segmentStart = index;
                    if (Peek()?.Type != BindingTokenType.Identifier)
                    {
                        if (speculative)
                        {
                            index = start;
                            return null;
                        }
                        var missing = Create(new SimpleNameBindingParserNode(""), segmentStart);
                        missing.NodeErrors.Add("An identifier was expected.");
                        name = name == null ? (BindingParserNode)missing : Create(new MemberAccessBindingParserNode(name, missing), start);
                        type = Create(new ActualTypeReferenceBindingParserNode(name), start);
                        break;
                    }
                    var identifier = Tokens[index++].Text;
                    var identifierEnd = index;
                    var simple = Create(new SimpleNameBindingParserNode(identifier), segmentStart);
                    var typeArguments = TryReadTypeArguments(false);
                    var afterArguments = index;
                    var isLast = !(PeekType() == BindingTokenType.Dot && PeekTypeAfter(index + 1) == BindingTokenType.Identifier);
                    index = afterArguments;
                    if (isLast)
                    {
                        var typeName = name == null ? (BindingParserNode)simple : Create(new MemberAccessBindingParserNode(name, simple), start, identifierEnd);
                        type = Create(new ActualTypeReferenceBindingParserNode(typeName), start, identifierEnd);
                        if (typeArguments != null)
                            type = Create(new GenericTypeReferenceBindingParserNode(type, typeArguments), start);
                        break;
                    }
                    IdentifierNameBindingParserNode segment = typeArguments == null ? (IdentifierNameBindingParserNode)simple : Create(new GenericNameBindingParserNode(identifier, typeArguments), segmentStart);
                    name = name == null ? (BindingParserNode)segment : Create(new MemberAccessBindingParserNode(name, segment), start);
                    PeekType();
                    index++; // .
                }
            }

            // suffixes: T?, T[]
            while (true)
            {
                var afterType = index;
                var next = PeekType();
                if (next == BindingTokenType.QuestionMarkOperator)
                {
                    index++;
                    type = Create(new NullableTypeReferenceBindingParserNode(type), start);
                }
                else if (next == BindingTokenType.OpenArrayBrace && PeekTypeAfter(index + 1) == BindingTokenType.CloseArrayBrace)
                {
                    index++;
                    PeekType();
                    index++;
                    type = Create(new ArrayTypeReferenceBindingParserNode(type), start);
                }
                else
                {
                    index = afterType;
                    return type;
                }
            }
        }

        #endregion

        #region literals

        private static object ParseNumber(string text, out string error)
        {
            error = null;
            var digitsEnd = text.Length;
            while (digitsEnd > 0 && char.IsLetter(text[digitsEnd - 1]) && !(text[digitsEnd - 1] == 'e' || text[digitsEnd - 1] == 'E') ) digitsEnd--;
            var number = text.Substring(0, digitsEnd);
            var suffix = text.Substring(digitsEnd).ToLowerInvariant();
            var isReal = number.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0;
            var style = NumberStyles.Float;
            var culture = CultureInfo.InvariantCulture;
            try
            {
                switch (suffix)
                {
                    case "":
                        if (isReal) return double.Parse(number, style, culture);
                        if (int.TryParse(number, NumberStyles.None, culture, out var i)) return i;
                        if (long.TryParse(number, NumberStyles.None, culture, out var l)) return l;
                        return ulong.Parse(number, NumberStyles.None, culture);
                    case "l": return long.Parse(number, NumberStyles.None, culture);
                    case "u": return uint.Parse(number, NumberStyles.None, culture);
                    case "ul":
                    case "lu": return ulong.Parse(number, NumberStyles.None, culture);
                    case "f": return float.Parse(number, style, culture);
                    case "d": return double.Parse(number, style, culture);
                    case "m": return decimal.Parse(number, style, culture);
                }
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            error = $"'{text}' is not a valid number.";
            return 0;
        }

        private static string Unescape(string text)
        {
            if (text.IndexOf('\\') < 0)
                return text;
            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c != '\\' || i + 1 >= text.Length)
                {
                    sb.Append(c);
                    continue;
                }
                c = text[++i];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case '0': sb.Append('\0'); break;
                    case 'u' when i + 4 < text.Length && int.TryParse(text.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var code):
                        sb.Append((char)code);
                        i += 4;
                        break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
