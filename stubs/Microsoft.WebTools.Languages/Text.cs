// Stand-in for Visual Studio's HTML editor: text providers and ranges (Microsoft.WebTools.Languages.Shared.Text and
// Shared.Editor.Text), as the package reads them.
using System;
using Microsoft.VisualStudio.Text;

namespace Microsoft.WebTools.Languages.Shared.Text
{
    public interface ITextProvider
    {
        int Length { get; }
        int Version { get; }
        char this[int position] { get; }
        string GetText(int start, int length);
        string GetText(ITextRange range);
    }

    public interface ITextRange
    {
        int Start { get; }
        int End { get; }
        int Length { get; }
        bool Contains(int position);
    }

    /// <summary>A range of text positions.</summary>
    public class TextRange : ITextRange
    {
        public TextRange(int start, int length)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            Start = start;
            Length = length;
        }

        public TextRange(ITextRange range) : this(range.Start, range.Length) { }

        public static TextRange FromBounds(int start, int end) => new TextRange(start, end - start);

        public virtual int Start { get; protected set; }
        public virtual int Length { get; protected set; }
        public virtual int End => Start + Length;
        public virtual bool Contains(int position) => position >= Start && position < End;
        public bool Intersect(ITextRange other) => other.Start < End && Start < other.End;
        public override string ToString() => $"[{Start}...{End})";
    }

    public class TextChangeEventArgs : EventArgs
    {
        public TextChangeEventArgs(int start, int oldStart, int oldLength, int newLength, ITextProvider oldText, ITextProvider newText)
        {
            Start = start;
            OldStart = oldStart;
            OldLength = oldLength;
            NewLength = newLength;
            OldText = oldText;
            NewText = newText;
        }

        public int Start { get; }
        public int OldStart { get; }
        public int OldLength { get; }
        public int NewLength { get; }
        public ITextProvider OldText { get; }
        public ITextProvider NewText { get; }
    }
}

namespace Microsoft.WebTools.Languages.Shared.Editor.Text
{
    using Microsoft.WebTools.Languages.Shared.Text;

    public static class TextRangeSpanExtensions
    {
        /// <summary>The editor span of the same range.</summary>
        public static Span ToSpan(this ITextRange range) => new Span(range.Start, range.Length);
    }

    public interface ITextSnapshotProvider
    {
        ITextSnapshot Snapshot { get; }
    }

    /// <summary>A text provider over an editor snapshot.</summary>
    public class SnapshotTextProvider : ITextProvider, ITextSnapshotProvider
    {
        public SnapshotTextProvider(ITextSnapshot snapshot) { Snapshot = snapshot; }
        public ITextSnapshot Snapshot { get; }
        public int Length => Snapshot.Length;
        public int Version => Snapshot.Version.VersionNumber;
        public char this[int position] => position >= 0 && position < Snapshot.Length ? Snapshot[position] : '\0';
        public string GetText(int start, int length) => Snapshot.GetText(start, length);
        public string GetText(ITextRange range) => GetText(range.Start, range.Length);
    }
}
