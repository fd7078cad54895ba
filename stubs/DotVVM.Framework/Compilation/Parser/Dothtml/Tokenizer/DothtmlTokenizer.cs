// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer
{
    /// <summary>
    /// Splits dothtml markup into one sorted list of tokens that covers the whole text:
    /// directives (<c>@name value</c>) at the top, elements, attributes, bindings
    /// (<c>{name: expr}</c>, <c>{{name: expr}}</c> in text), comments and text. Bad input never
    /// throws: the token gets an <see cref="DothtmlToken.Error"/> (missing delimiters are
    /// zero-length tokens carrying the error).
    /// </summary>
    public class DothtmlTokenizer
    {
        private static readonly HashSet<string> RawTextElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "script", "style" };

        private enum BindingContext { Text, Unquoted, DoubleQuoted, SingleQuoted }

        private string text = string.Empty;
        private int position;

        /// <summary>The callers pass nothing or null; the argument is not used.</summary>
        public DothtmlTokenizer(object options = null)
        {
        }

        public List<DothtmlToken> Tokens { get; private set; } = new List<DothtmlToken>();

        public void Tokenize(string sourceText)
        {
            Init(sourceText);
            ReadDirectives();
            ReadContent();
        }

        /// <summary>
        /// Tokenizes the text as a single attribute value; true when the whole text is one
        /// well-formed binding (<c>{name: expression}</c>). With <paramref name="usesDoubleQuotes"/>
        /// the value is taken as written inside double quotes, so a '"' outside a string ends it.
        /// </summary>
        public bool TokenizeBinding(string sourceText, bool usesDoubleQuotes = false)
        {
            Init(sourceText);
            if (Peek() != '{')
                return false;
            ReadBinding(usesDoubleQuotes ? BindingContext.DoubleQuoted : BindingContext.Unquoted);
            ReadWhiteSpace();
            var bindingTokens = Tokens.Where(t => t.Type != DothtmlTokenType.WhiteSpace).ToList();
            return position == text.Length
                && !Tokens.Any(t => t.HasError)
                && bindingTokens.Count >= 3
                && bindingTokens[1].Length > 0;
        }

        private void Init(string sourceText)
        {
            text = sourceText ?? string.Empty;
            position = 0;
            Tokens = new List<DothtmlToken>();
        }

        #region helpers

        private char Peek(int offset = 0) => position + offset < text.Length ? text[position + offset] : '\0';

        private bool IsEnd => position >= text.Length;

        private bool StartsWith(string s, StringComparison comparison = StringComparison.Ordinal)
            => string.Compare(text, position, s, 0, s.Length, comparison) == 0 && position + s.Length <= text.Length;

        private DothtmlToken Emit(DothtmlTokenType type, int length)
        {
            var token = new DothtmlToken(type, position, text.Substring(position, length))
            {
                ColumnNumber = position - (position == 0 ? 0 : text.LastIndexOf('\n', position - 1) + 1)
            };
            Tokens.Add(token);
            position += length;
            return token;
        }

        private DothtmlToken EmitMissing(DothtmlTokenType type, string error)
        {
            var token = Emit(type, 0);
            token.Error = new TokenError(error, new TextRange(token.StartPosition, 0));
            return token;
        }

        private static void SetError(DothtmlToken token, string error)
        {
            token.Error = new TokenError(error, new TextRange(token.StartPosition, token.Length));
        }

        private int CountWhile(int from, Func<char, bool> predicate)
        {
            var i = from;
            while (i < text.Length && predicate(text[i])) i++;
            return i - from;
        }

        private void ReadWhiteSpace()
        {
            var length = CountWhile(position, char.IsWhiteSpace);
            if (length > 0) Emit(DothtmlTokenType.WhiteSpace, length);
        }

        private static bool IsInlineWhiteSpace(char c) => c != '\r' && c != '\n' && char.IsWhiteSpace(c);

        private static bool IsIdentifierChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        private static bool IsNameStart(char c) => char.IsLetter(c) || c == '_';

        private static bool IsTagNameChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.';

        private static bool IsAttributeNameChar(char c)
            => !char.IsWhiteSpace(c) && c != '\0' && c != '=' && c != '>' && c != '<' && c != '/' && c != ':'
               && c != '"' && c != '\'' && c != '{' && c != '}';

        /// <summary>Emits the range as optional leading whitespace, a Text token (zero-length when empty) and optional trailing whitespace.</summary>
        private DothtmlToken EmitTrimmed(int end)
        {
            var leading = CountWhile(position, char.IsWhiteSpace);
            if (position + leading > end) leading = end - position;
            if (leading > 0) Emit(DothtmlTokenType.WhiteSpace, leading);
            var trailing = 0;
            while (end - trailing - 1 >= position && char.IsWhiteSpace(text[end - trailing - 1])) trailing++;
            var valueToken = Emit(DothtmlTokenType.Text, end - trailing - position);
            if (trailing > 0) Emit(DothtmlTokenType.WhiteSpace, trailing);
            return valueToken;
        }

        #endregion

        private void ReadDirectives()
        {
            while (true)
            {
                ReadWhiteSpace();
                if (Peek() != '@')
                    return;

                Emit(DothtmlTokenType.DirectiveStart, 1);
                var name = Emit(DothtmlTokenType.DirectiveName, CountWhile(position, IsIdentifierChar));
                if (name.Length == 0)
                    SetError(name, "The directive name is missing.");

                var whiteSpace = CountWhile(position, IsInlineWhiteSpace);
                if (whiteSpace > 0) Emit(DothtmlTokenType.WhiteSpace, whiteSpace);

                var lineEnd = position + CountWhile(position, c => c != '\r' && c != '\n');
                var trailing = 0;
                while (lineEnd - trailing - 1 >= position && char.IsWhiteSpace(text[lineEnd - trailing - 1])) trailing++;
                Emit(DothtmlTokenType.Text, lineEnd - trailing - position);
                if (trailing > 0) Emit(DothtmlTokenType.WhiteSpace, trailing);
            }
        }

        private void ReadContent()
        {
            while (!IsEnd)
            {
                if (Peek() == '<')
                {
                    if (StartsWith("<%--"))
                    {
                        ReadDelimited(DothtmlTokenType.OpenServerComment, "<%--", DothtmlTokenType.CommentBody, DothtmlTokenType.CloseServerComment, "--%>", "The server comment is not closed.");
                        continue;
                    }
                    if (StartsWith("<!--"))
                    {
                        ReadDelimited(DothtmlTokenType.OpenComment, "<!--", DothtmlTokenType.CommentBody, DothtmlTokenType.CloseComment, "-->", "The comment is not closed.");
                        continue;
                    }
                    if (StartsWith("<![CDATA["))
                    {
                        ReadDelimited(DothtmlTokenType.OpenCData, "<![CDATA[", DothtmlTokenType.CDataBody, DothtmlTokenType.CloseCData, "]]>", "The CDATA section is not closed.");
                        continue;
                    }
                    if (StartsWith("<!"))
                    {
                        var open = StartsWith("<!DOCTYPE", StringComparison.OrdinalIgnoreCase) ? "<!DOCTYPE" : "<!";
                        ReadDelimited(DothtmlTokenType.OpenDoctype, text.Substring(position, open.Length), DothtmlTokenType.DoctypeBody, DothtmlTokenType.CloseDoctype, ">", "The doctype is not closed.");
                        continue;
                    }
                    if (IsNameStart(Peek(1)) || (Peek(1) == '/' && IsNameStart(Peek(2))))
                    {
                        var (tagName, isClosing, isSelfClosing) = ReadTag();
                        if (!isClosing && !isSelfClosing && RawTextElements.Contains(tagName))
                            ReadRawText(tagName);
                        continue;
                    }
                }
                else if (Peek() == '{' && IsTextBindingStart())
                {
                    ReadBinding(BindingContext.Text);
                    continue;
                }
                ReadText();
            }
        }

        private bool IsTextBindingStart()
        {
            if (Peek(1) == '{')
                return true;
            var i = position + 1;
            i += CountWhile(i, char.IsWhiteSpace);
            var nameLength = CountWhile(i, IsIdentifierChar);
            if (nameLength == 0 || !IsNameStart(text[i]))
                return false;
            i += nameLength;
            i += CountWhile(i, char.IsWhiteSpace);
            return i < text.Length && text[i] == ':';
        }

        private bool IsContentConstructStart(int i)
        {
            var c = text[i];
            if (c == '<')
            {
                var next = i + 1 < text.Length ? text[i + 1] : '\0';
                var next2 = i + 2 < text.Length ? text[i + 2] : '\0';
                return next == '!' || next == '%' && next2 == '-' || IsNameStart(next) || next == '/' && IsNameStart(next2);
            }
            if (c == '{')
            {
                var saved = position;
                position = i;
                var result = IsTextBindingStart();
                position = saved;
                return result;
            }
            return false;
        }

        private void ReadText()
        {
            var end = position + 1;
            while (end < text.Length && !IsContentConstructStart(end)) end++;
            EmitTextRun(end);
        }

        private void EmitTextRun(int end)
        {
            var leading = CountWhile(position, char.IsWhiteSpace);
            if (position + leading >= end)
            {
                Emit(DothtmlTokenType.WhiteSpace, end - position);
                return;
            }
            EmitTrimmed(end);
        }

        private void ReadRawText(string tagName)
        {
            var end = text.IndexOf("</" + tagName, position, StringComparison.OrdinalIgnoreCase);
            if (end < 0) end = text.Length;
            if (end > position) EmitTextRun(end);
        }

        private void ReadDelimited(DothtmlTokenType openType, string open, DothtmlTokenType bodyType, DothtmlTokenType closeType, string close, string notClosedError)
        {
            Emit(openType, open.Length);
            var end = text.IndexOf(close, position, StringComparison.Ordinal);
            Emit(bodyType, (end < 0 ? text.Length : end) - position);
            if (end < 0)
                EmitMissing(closeType, notClosedError);
            else
                Emit(closeType, close.Length);
        }

        private (string tagName, bool isClosing, bool isSelfClosing) ReadTag()
        {
            Emit(DothtmlTokenType.OpenTag, 1);
            var isClosing = false;
            if (Peek() == '/')
            {
                Emit(DothtmlTokenType.Slash, 1);
                isClosing = true;
            }

            var name = Emit(DothtmlTokenType.Text, CountWhile(position, IsTagNameChar));
            var tagName = name.Text;
            if (Peek() == ':')
            {
                Emit(DothtmlTokenType.Colon, 1);
                var second = Emit(DothtmlTokenType.Text, CountWhile(position, IsTagNameChar));
                if (second.Length == 0)
                    SetError(second, "The tag name is missing after the prefix.");
                tagName = null;
            }

            while (true)
            {
                ReadWhiteSpace();
                var c = Peek();
                if (c == '>')
                {
                    Emit(DothtmlTokenType.CloseTag, 1);
                    return (tagName, isClosing, false);
                }
                if (c == '/' && Peek(1) == '>')
                {
                    Emit(DothtmlTokenType.Slash, 1);
                    Emit(DothtmlTokenType.CloseTag, 1);
                    return (tagName, isClosing, true);
                }
                if (IsEnd || c == '<')
                {
                    EmitMissing(DothtmlTokenType.CloseTag, "The tag is not closed, '>' expected.");
                    return (tagName, isClosing, false);
                }
                if (!isClosing && IsAttributeNameChar(c))
                {
                    ReadAttribute();
                }
                else
                {
                    var junk = Emit(DothtmlTokenType.Text, 1);
                    SetError(junk, isClosing ? "Unexpected character in the closing tag." : $"Unexpected character '{c}' in the tag.");
                }
            }
        }

        private void ReadAttribute()
        {
            Emit(DothtmlTokenType.Text, CountWhile(position, IsAttributeNameChar));
            if (Peek() == ':')
            {
                Emit(DothtmlTokenType.Colon, 1);
                var name = Emit(DothtmlTokenType.Text, CountWhile(position, IsAttributeNameChar));
                if (name.Length == 0)
                    SetError(name, "The attribute name is missing after the prefix.");
            }

            var whiteSpace = CountWhile(position, char.IsWhiteSpace);
            if (position + whiteSpace >= text.Length || text[position + whiteSpace] != '=')
                return;
            if (whiteSpace > 0) Emit(DothtmlTokenType.WhiteSpace, whiteSpace);
            Emit(DothtmlTokenType.Equals, 1);
            ReadWhiteSpace();

            var c = Peek();
            if (c == '"' || c == '\'')
            {
                var quoteType = c == '"' ? DothtmlTokenType.DoubleQuote : DothtmlTokenType.SingleQuote;
                Emit(quoteType, 1);
                ReadQuotedValue(c);
                if (Peek() == c)
                    Emit(quoteType, 1);
                else
                    EmitMissing(quoteType, "The attribute value is not closed.");
            }
            else if (c == '{')
            {
                ReadBinding(BindingContext.Unquoted);
            }
            else if (IsEnd || c == '>' || c == '<' || (c == '/' && Peek(1) == '>'))
            {
                EmitMissing(DothtmlTokenType.Text, "The attribute value is missing.");
            }
            else
            {
                var end = position;
                while (end < text.Length && !char.IsWhiteSpace(text[end]) && text[end] != '>' && text[end] != '<'
                       && !(text[end] == '/' && end + 1 < text.Length && text[end + 1] == '>'))
                    end++;
                Emit(DothtmlTokenType.Text, end - position);
            }
        }

        private void ReadQuotedValue(char quote)
        {
            var whiteSpace = CountWhile(position, char.IsWhiteSpace);
            if (position + whiteSpace < text.Length && text[position + whiteSpace] == '{')
            {
                if (whiteSpace > 0) Emit(DothtmlTokenType.WhiteSpace, whiteSpace);
                ReadBinding(quote == '"' ? BindingContext.DoubleQuoted : BindingContext.SingleQuoted);
                ReadWhiteSpace();
                var rest = CountWhile(position, ch => ch != quote);
                if (rest > 0 && position + rest < text.Length)
                {
                    var junk = Emit(DothtmlTokenType.Text, rest);
                    SetError(junk, "Unexpected text after the binding.");
                }
                return;
            }

            var end = text.IndexOf(quote, position);
            if (end < 0)
            {
                end = position + CountWhile(position, ch => ch != '\n' && ch != '>' && ch != '<');
            }
            Emit(DothtmlTokenType.Text, end - position);
        }

        private void ReadBinding(BindingContext context)
        {
            var isDouble = context == BindingContext.Text && Peek(1) == '{';
            Emit(DothtmlTokenType.OpenBinding, isDouble ? 2 : 1);
            ReadWhiteSpace();

            Emit(DothtmlTokenType.Text, CountWhile(position, IsIdentifierChar));
            ReadWhiteSpace();
            if (Peek() == ':')
                Emit(DothtmlTokenType.Colon, 1);
            else
                EmitMissing(DothtmlTokenType.Colon, "The binding name must be followed by ':'.");

            var quote = context == BindingContext.DoubleQuoted ? '"' : context == BindingContext.SingleQuoted ? '\'' : '\0';
            var (valueEnd, closed) = FindBindingValueEnd(isDouble, quote, context == BindingContext.Unquoted);
            EmitTrimmed(valueEnd);

            if (closed)
                Emit(DothtmlTokenType.CloseBinding, isDouble ? 2 : 1);
            else
                EmitMissing(DothtmlTokenType.CloseBinding, "The binding is not closed, '" + (isDouble ? "}}" : "}") + "' expected.");
        }

        /// <summary>
        /// Finds the end of the binding expression: the closing brace at nesting depth 0, skipping
        /// string literals. An unquoted attribute binding cannot span lines or contain '&lt;'.
        /// When the binding is not closed, the value ends at the line end, '&lt;' or the enclosing
        /// attribute quote.
        /// </summary>
        private (int end, bool closed) FindBindingValueEnd(bool isDouble, char attributeQuote, bool stopAtLineEnd)
        {
            var depth = 0;
            var i = position;
            while (i < text.Length)
            {
                var c = text[i];
                if (c == attributeQuote || stopAtLineEnd && (c == '\n' || c == '<'))
                    break;
                if (c == '"' || c == '\'')
                {
                    var j = i + 1;
                    while (j < text.Length && text[j] != c && text[j] != attributeQuote)
                    {
                        if (text[j] == '\\') j++;
                        j++;
                    }
                    if (j >= text.Length || text[j] == attributeQuote)
                    {
                        i = j;
                        break;
                    }
                    i = j + 1;
                    continue;
                }
                if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
                {
                    if (depth > 0)
                        depth--;
                    else if (!isDouble)
                        return (i, true);
                    else if (i + 1 < text.Length && text[i + 1] == '}')
                        return (i, true);
                }
                i++;
            }

            // not closed: do not swallow the rest of the document
            var end = position;
            while (end < i && text[end] != '\n' && text[end] != '<') end++;
            return (end, false);
        }
    }
}
