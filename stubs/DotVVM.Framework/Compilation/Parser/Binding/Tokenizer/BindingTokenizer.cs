// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
using System.Collections.Generic;

namespace DotVVM.Framework.Compilation.Parser.Binding.Tokenizer
{
    public enum BindingTokenType
    {
        WhiteSpace,
        Identifier,
        Dot,
        Comma,
        OpenParenthesis,
        CloseParenthesis,
        OpenArrayBrace,
        CloseArrayBrace,
        OpenCurlyBrace,
        CloseCurlyBrace,
        AddOperator,
        SubtractOperator,
        MultiplyOperator,
        DivideOperator,
        ModulusOperator,
        UnsupportedOperator,
        EqualsEqualsOperator,
        NotEqualsOperator,
        LessThanOperator,
        LessThanEqualsOperator,
        GreaterThanOperator,
        GreaterThanEqualsOperator,
        NotOperator,
        NullCoalescingOperator,
        AndOperator,
        AndAlsoOperator,
        OrOperator,
        OrElseOperator,
        AssignOperator,
        QuestionMarkOperator,
        ColonOperator,
        Semicolon,
        LambdaOperator,
        StringLiteralToken,
        InterpolatedStringToken,
        NumberLiteral
    }

    public class BindingToken : TokenBase
    {
        public BindingToken(BindingTokenType type, int startPosition, string text)
        {
            Type = type;
            StartPosition = startPosition;
            Length = text.Length;
            Text = text;
        }

        public BindingTokenType Type { get; }

        public override string ToString() => $"{Type} '{Text}' [{StartPosition}, {EndPosition})";
    }

    /// <summary>
    /// Splits a binding expression (C#-like) into tokens; positions are relative to the
    /// tokenized string. Never throws: an unclosed string literal runs to the end.
    /// </summary>
    public class BindingTokenizer
    {
        private string text = string.Empty;
        private int position;

        public List<BindingToken> Tokens { get; private set; } = new List<BindingToken>();

        public void Tokenize(string sourceText)
        {
            text = sourceText ?? string.Empty;
            position = 0;
            Tokens = new List<BindingToken>();

            while (position < text.Length)
            {
                var c = text[position];
                if (char.IsWhiteSpace(c))
                {
                    var end = position;
                    while (end < text.Length && char.IsWhiteSpace(text[end])) end++;
                    Emit(BindingTokenType.WhiteSpace, end - position);
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    var end = position;
                    while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')) end++;
                    Emit(BindingTokenType.Identifier, end - position);
                }
                else if (char.IsDigit(c))
                {
                    Emit(BindingTokenType.NumberLiteral, ReadNumberLength());
                }
                else if (c == '"' || c == '\'')
                {
                    Emit(BindingTokenType.StringLiteralToken, SkipString(position) - position);
                }
                else if (c == '$' && (Peek(1) == '"' || Peek(1) == '\''))
                {
                    Emit(BindingTokenType.InterpolatedStringToken, SkipInterpolatedString() - position);
                }
                else
                {
                    ReadOperator(c);
                }
            }
        }

        private char Peek(int offset) => position + offset < text.Length ? text[position + offset] : '\0';

        private void Emit(BindingTokenType type, int length)
        {
            Tokens.Add(new BindingToken(type, position, text.Substring(position, length)));
            position += length;
        }

        private int ReadNumberLength()
        {
            var i = position;
            while (i < text.Length && char.IsDigit(text[i])) i++;
            if (i + 1 < text.Length && text[i] == '.' && char.IsDigit(text[i + 1]))
            {
                i++;
                while (i < text.Length && char.IsDigit(text[i])) i++;
            }
            if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
            {
                var j = i + 1;
                if (j < text.Length && (text[j] == '+' || text[j] == '-')) j++;
                if (j < text.Length && char.IsDigit(text[j]))
                {
                    i = j;
                    while (i < text.Length && char.IsDigit(text[i])) i++;
                }
            }
            while (i < text.Length && char.IsLetter(text[i])) i++; // suffix (L, UL, f, d, m)
            return i - position;
        }

        /// <summary>Returns the index after the closing quote (or the text length when unclosed).</summary>
        private int SkipString(int start)
        {
            var quote = text[start];
            var i = start + 1;
            while (i < text.Length && text[i] != quote)
            {
                if (text[i] == '\\') i++;
                i++;
            }
            return i < text.Length ? i + 1 : text.Length;
        }

        private int SkipInterpolatedString()
        {
            var quote = text[position + 1];
            var i = position + 2;
            var depth = 0;
            while (i < text.Length)
            {
                var c = text[i];
                if (depth == 0)
                {
                    if (c == quote) return i + 1;
                    if (c == '\\') { i += 2; continue; }
                    if (c == '{' && i + 1 < text.Length && text[i + 1] == '{') { i += 2; continue; }
                    if (c == '{') depth++;
                    i++;
                }
                else
                {
                    if (c == '"' || c == '\'') { i = SkipString(i); continue; }
                    if (c == '{') depth++;
                    else if (c == '}') depth--;
                    i++;
                }
            }
            return text.Length;
        }

        private void ReadOperator(char c)
        {
            var next = Peek(1);
            switch (c)
            {
                case '.': Emit(BindingTokenType.Dot, 1); return;
                case ',': Emit(BindingTokenType.Comma, 1); return;
                case '(': Emit(BindingTokenType.OpenParenthesis, 1); return;
                case ')': Emit(BindingTokenType.CloseParenthesis, 1); return;
                case '[': Emit(BindingTokenType.OpenArrayBrace, 1); return;
                case ']': Emit(BindingTokenType.CloseArrayBrace, 1); return;
                case '{': Emit(BindingTokenType.OpenCurlyBrace, 1); return;
                case '}': Emit(BindingTokenType.CloseCurlyBrace, 1); return;
                case '+': Emit(BindingTokenType.AddOperator, 1); return;
                case '-': Emit(BindingTokenType.SubtractOperator, 1); return;
                case '*': Emit(BindingTokenType.MultiplyOperator, 1); return;
                case '/': Emit(BindingTokenType.DivideOperator, 1); return;
                case '%': Emit(BindingTokenType.ModulusOperator, 1); return;
                case ':': Emit(BindingTokenType.ColonOperator, 1); return;
                case ';': Emit(BindingTokenType.Semicolon, 1); return;
                case '=':
                    if (next == '=') Emit(BindingTokenType.EqualsEqualsOperator, 2);
                    else if (next == '>') Emit(BindingTokenType.LambdaOperator, 2);
                    else Emit(BindingTokenType.AssignOperator, 1);
                    return;
                case '!':
                    if (next == '=') Emit(BindingTokenType.NotEqualsOperator, 2);
                    else Emit(BindingTokenType.NotOperator, 1);
                    return;
                case '<':
                    if (next == '=') Emit(BindingTokenType.LessThanEqualsOperator, 2);
                    else Emit(BindingTokenType.LessThanOperator, 1);
                    return;
                case '>':
                    if (next == '=') Emit(BindingTokenType.GreaterThanEqualsOperator, 2);
                    else Emit(BindingTokenType.GreaterThanOperator, 1);
                    return;
                case '&':
                    if (next == '&') Emit(BindingTokenType.AndAlsoOperator, 2);
                    else Emit(BindingTokenType.AndOperator, 1);
                    return;
                case '|':
                    if (next == '|') Emit(BindingTokenType.OrElseOperator, 2);
                    else Emit(BindingTokenType.OrOperator, 1);
                    return;
                case '?':
                    if (next == '?') Emit(BindingTokenType.NullCoalescingOperator, 2);
                    else Emit(BindingTokenType.QuestionMarkOperator, 1);
                    return;
                default:
                    Emit(BindingTokenType.UnsupportedOperator, 1);
                    return;
            }
        }
    }
}
