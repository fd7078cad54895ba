// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
namespace DotVVM.Framework.Compilation.Parser
{
    /// <summary>A span of source text: start, length and (exclusive) end position.</summary>
    public interface ITextRange
    {
        int StartPosition { get; }
        int Length { get; }
        int EndPosition { get; }
    }

    /// <summary>An immutable text range.</summary>
    public class TextRange : ITextRange
    {
        public TextRange(int startPosition, int length)
        {
            StartPosition = startPosition;
            Length = length;
        }

        public int StartPosition { get; }
        public int Length { get; }
        public int EndPosition => StartPosition + Length;

        public static TextRange FromBounds(int start, int end) => new TextRange(start, end - start);

        public override string ToString() => $"[{StartPosition}, {EndPosition})";
    }

    /// <summary>
    /// Base of the tokens of both tokenizers. Position, length and text are settable: the
    /// editor's incremental cache shifts and rewrites tokens in place.
    /// </summary>
    public abstract class TokenBase : ITextRange
    {
        public int StartPosition { get; set; }
        public int Length { get; set; }
        public int EndPosition => StartPosition + Length;
        public string Text { get; set; }

        public override string ToString() => $"{Text} [{StartPosition}, {EndPosition})";
    }
}
