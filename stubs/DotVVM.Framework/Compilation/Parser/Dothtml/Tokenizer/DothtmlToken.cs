// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
namespace DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer
{
    public enum DothtmlTokenType
    {
        Text,
        WhiteSpace,
        OpenTag,
        CloseTag,
        Slash,
        Colon,
        Equals,
        SingleQuote,
        DoubleQuote,
        OpenBinding,
        CloseBinding,
        DirectiveStart,
        DirectiveName,
        OpenComment,
        CommentBody,
        CloseComment,
        OpenServerComment,
        CloseServerComment,
        OpenCData,
        CDataBody,
        CloseCData,
        OpenDoctype,
        DoctypeBody,
        CloseDoctype
    }

    /// <summary>What is wrong with a token: the message and the place to mark (may be zero-length).</summary>
    public class TokenError
    {
        public TokenError(string errorMessage, ITextRange range)
        {
            ErrorMessage = errorMessage;
            Range = range;
        }

        public string ErrorMessage { get; }
        public ITextRange Range { get; }
    }

    public class DothtmlToken : TokenBase
    {
        public DothtmlToken(DothtmlTokenType type, int startPosition, string text)
        {
            Type = type;
            StartPosition = startPosition;
            Length = text.Length;
            Text = text;
        }

        public DothtmlTokenType Type { get; }

        /// <summary>0-based column of the token's start within its line (as tokenized).</summary>
        public int ColumnNumber { get; internal set; }
        public TokenError Error { get; internal set; }
        public bool HasError => Error != null;

        public override string ToString() => $"{Type} '{Text}' [{StartPosition}, {EndPosition})";
    }
}
