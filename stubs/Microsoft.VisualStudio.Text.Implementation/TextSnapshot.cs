// Stand-in for Visual Studio's editor implementation: snapshots, lines, versions, changes, edits and tracking points/spans.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace Microsoft.VisualStudio.Text.Implementation
{
    public class TextSnapshot : ITextSnapshot
    {
        private readonly string text;
        private readonly int[] lineStarts;

        internal TextSnapshot(TextBuffer buffer, TextVersion version, string text)
        {
            this.text = text;
            TextBuffer = buffer;
            TypedVersion = version;
            ContentType = buffer.ContentType;
            var starts = new List<int> { 0 };
            for (int i = 0; i < text.Length; i++)
            {
                // Only \r\n, a lone \r and \n end a line here. Visual Studio's editor also breaks
                // lines at U+0085, U+2028 and U+2029, so text holding those has fewer lines in
                // this stub.
                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n') { starts.Add(i + 2); i++; }
                else if (text[i] == '\n' || text[i] == '\r') starts.Add(i + 1);
            }
            lineStarts = starts.ToArray();
        }

        internal TextVersion TypedVersion { get; }
        public ITextBuffer TextBuffer { get; }
        public IContentType ContentType { get; }
        public ITextVersion Version => TypedVersion;
        public int Length => text.Length;
        public int LineCount => lineStarts.Length;
        public char this[int position] => text[position];
        public IEnumerable<ITextSnapshotLine> Lines => Enumerable.Range(0, LineCount).Select(GetLineFromLineNumber);

        public string GetText(Span span) => text.Substring(span.Start, span.Length);
        public string GetText(int startIndex, int length) => text.Substring(startIndex, length);
        public string GetText() => text;
        public char[] ToCharArray(int startIndex, int length) => text.ToCharArray(startIndex, length);
        public void CopyTo(int sourceIndex, char[] destination, int destinationIndex, int count) => text.CopyTo(sourceIndex, destination, destinationIndex, count);

        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode) => new TrackingPoint(this, position, trackingMode);
        /// <summary>
        /// The fidelity argument is ignored on every tracking overload here, and the point or span
        /// always reports Forward fidelity. Visual Studio honours UndoRedo and Backward fidelity.
        /// </summary>
        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => new TrackingPoint(this, position, trackingMode);
        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) => new TrackingSpan(this, span, trackingMode);
        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => new TrackingSpan(this, span, trackingMode);
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) => new TrackingSpan(this, new Span(start, length), trackingMode);
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => new TrackingSpan(this, new Span(start, length), trackingMode);

        public ITextSnapshotLine GetLineFromLineNumber(int lineNumber)
        {
            if (lineNumber < 0 || lineNumber >= lineStarts.Length)
                throw new ArgumentOutOfRangeException(nameof(lineNumber));
            int start = lineStarts[lineNumber];
            int endIncludingBreak = lineNumber + 1 < lineStarts.Length ? lineStarts[lineNumber + 1] : text.Length;
            int end = endIncludingBreak;
            while (end > start && (text[end - 1] == '\n' || text[end - 1] == '\r') && end > endIncludingBreak - 2) end--;
            return new TextSnapshotLine(this, lineNumber, start, end - start, endIncludingBreak - end);
        }

        public ITextSnapshotLine GetLineFromPosition(int position) => GetLineFromLineNumber(GetLineNumberFromPosition(position));

        public int GetLineNumberFromPosition(int position)
        {
            if (position < 0 || position > text.Length)
                throw new ArgumentOutOfRangeException(nameof(position));
            int i = Array.BinarySearch(lineStarts, position);
            return i >= 0 ? i : ~i - 1;
        }

        public void Write(TextWriter writer, Span span) => writer.Write(GetText(span));
        public void Write(TextWriter writer) => writer.Write(text);

        public override string ToString() => text;
    }

    public class TextSnapshotLine : ITextSnapshotLine
    {
        internal TextSnapshotLine(ITextSnapshot snapshot, int lineNumber, int start, int length, int lineBreakLength)
        {
            Snapshot = snapshot;
            LineNumber = lineNumber;
            Start = new SnapshotPoint(snapshot, start);
            Length = length;
            LineBreakLength = lineBreakLength;
        }

        public ITextSnapshot Snapshot { get; }
        public SnapshotSpan Extent => new SnapshotSpan(Start, Length);
        public SnapshotSpan ExtentIncludingLineBreak => new SnapshotSpan(Start, LengthIncludingLineBreak);
        public int LineNumber { get; }
        public SnapshotPoint Start { get; }
        public int Length { get; }
        public int LengthIncludingLineBreak => Length + LineBreakLength;
        public SnapshotPoint End => Start + Length;
        public SnapshotPoint EndIncludingLineBreak => Start + LengthIncludingLineBreak;
        public int LineBreakLength { get; }
        public string GetText() => Extent.GetText();
        public string GetTextIncludingLineBreak() => ExtentIncludingLineBreak.GetText();
        public string GetLineBreakText() => Snapshot.GetText(End.Position, LineBreakLength);
    }

    public class TextVersion : ITextVersion
    {
        private readonly TextBuffer buffer;

        internal TextVersion(TextBuffer buffer, int versionNumber, int length, INormalizedTextChangeCollection changesFromPrevious)
        {
            this.buffer = buffer;
            VersionNumber = versionNumber;
            // ReiteratedVersionNumber always equals VersionNumber here. In Visual Studio, an undo
            // or redo gives a version the number of the earlier version it reproduces.
            ReiteratedVersionNumber = versionNumber;
            Length = length;
        }

        public ITextVersion Next { get; private set; }
        public int Length { get; }
        public INormalizedTextChangeCollection Changes { get; private set; }
        public ITextBuffer TextBuffer => buffer;
        public int VersionNumber { get; }
        public int ReiteratedVersionNumber { get; }

        internal TextVersion CreateNext(IList<TextChange> changes, int newLength)
        {
            Changes = new TextChangeCollection(changes);
            var next = new TextVersion(buffer, VersionNumber + 1, newLength, Changes);
            Next = next;
            return next;
        }

        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode) => new TrackingPoint(this, position, trackingMode);
        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => new TrackingPoint(this, position, trackingMode);
        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) => new TrackingSpan(this, span, trackingMode);
        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => new TrackingSpan(this, span, trackingMode);
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) => new TrackingSpan(this, new Span(start, length), trackingMode);
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => new TrackingSpan(this, new Span(start, length), trackingMode);
        /// <summary>
        /// The custom state and the CustomTrackToVersion callback are dropped, so the span tracks
        /// as an ordinary EdgeExclusive span. Visual Studio calls the callback to track it.
        /// </summary>
        public ITrackingSpan CreateCustomTrackingSpan(Span span, TrackingFidelityMode trackingFidelity, object customState, CustomTrackToVersion behavior) => new TrackingSpan(this, span, SpanTrackingMode.EdgeExclusive);
    }

    public class TextChange : ITextChange
    {
        public TextChange(int oldPosition, int newPosition, string oldText, string newText)
        {
            OldPosition = oldPosition;
            NewPosition = newPosition;
            OldText = oldText ?? "";
            NewText = newText ?? "";
        }

        public Span OldSpan => new Span(OldPosition, OldLength);
        public Span NewSpan => new Span(NewPosition, NewLength);
        public int OldPosition { get; }
        public int NewPosition { get; }
        public int Delta => NewLength - OldLength;
        public int OldEnd => OldPosition + OldLength;
        public int NewEnd => NewPosition + NewLength;
        public string OldText { get; }
        public string NewText { get; }
        public int OldLength => OldText.Length;
        public int NewLength => NewText.Length;
        public int LineCountDelta => CountLines(NewText) - CountLines(OldText);
        /// <summary>
        /// Only '\n' is counted, so a change that adds or removes a lone '\r' break reports a
        /// LineCountDelta of zero. Visual Studio counts every kind of line break.
        /// </summary>
        private static int CountLines(string s) => s.Count(c => c == '\n');
    }

    internal class TextChangeCollection : List<ITextChange>, INormalizedTextChangeCollection
    {
        public TextChangeCollection(IEnumerable<ITextChange> changes) : base(changes) { }
        public bool IncludesLineChanges => this.Any(c => c.LineCountDelta != 0 || c.OldText.Contains("\n"));
    }

    public class TextEdit : ITextEdit
    {
        private readonly TextBuffer buffer;
        private readonly List<TextChange> changes = new List<TextChange>();

        internal TextEdit(TextBuffer buffer, TextSnapshot snapshot, object editTag)
        {
            this.buffer = buffer;
            Snapshot = snapshot;
            EditTag = editTag;
        }

        internal object EditTag { get; }
        public ITextSnapshot Snapshot { get; }
        public bool Canceled { get; private set; }
        public bool HasEffectiveChanges => changes.Count > 0;
        /// <summary>
        /// No change is ever rejected here: HasFailedChanges is always false and Replace always
        /// returns true. Visual Studio fails changes that touch read-only regions.
        /// </summary>
        public bool HasFailedChanges => false;

        public bool Insert(int position, string text) => Replace(new Span(position, 0), text);
        public bool Insert(int position, char[] characterBuffer, int startIndex, int length) => Insert(position, new string(characterBuffer, startIndex, length));
        public bool Delete(Span deleteSpan) => Replace(deleteSpan, "");
        public bool Delete(int startPosition, int charsToDelete) => Delete(new Span(startPosition, charsToDelete));
        public bool Replace(int startPosition, int charsToReplace, string replaceWith) => Replace(new Span(startPosition, charsToReplace), replaceWith);

        public bool Replace(Span replaceSpan, string replaceWith)
        {
            if (replaceSpan.End > Snapshot.Length)
                throw new ArgumentOutOfRangeException(nameof(replaceSpan));
            if (changes.Any(c => c.OldSpan.OverlapsWith(replaceSpan)))
                throw new InvalidOperationException("Overlapping changes in one edit.");
            changes.Add(new TextChange(replaceSpan.Start, replaceSpan.Start, Snapshot.GetText(replaceSpan), replaceWith ?? ""));
            return true;
        }

        public ITextSnapshot Apply()
        {
            if (Canceled) throw new InvalidOperationException("The edit was cancelled.");
            // Nothing here stops Apply from running twice on one edit. Visual Studio's edit throws
            // InvalidOperationException once it has been applied.
            return buffer.ApplyEdit(this, changes);
        }

        public void Cancel() { Canceled = true; buffer.EndEdit(this); }
        public void Dispose() { buffer.EndEdit(this); }
    }

    /// <summary>Maps a position forward through the recorded changes of later versions.</summary>
    internal static class Tracking
    {
        public static int Map(ITextVersion from, ITextVersion to, int position, bool positive)
        {
            for (var v = from; v != null && v.VersionNumber < to.VersionNumber && v.Changes != null; v = v.Next)
                position = MapOne(v.Changes, position, positive);
            return position;
        }

        private static int MapOne(IEnumerable<ITextChange> changes, int position, bool positive)
        {
            int delta = 0;
            foreach (var c in changes.OrderBy(c => c.OldPosition))
            {
                if (position < c.OldPosition)
                    break;
                if (position > c.OldEnd)
                {
                    delta += c.Delta;
                    continue;
                }
                if (position == c.OldEnd && c.OldLength > 0)
                    return c.NewEnd;
                return positive ? c.NewEnd : c.NewPosition;
            }
            return position + delta;
        }
    }

    public class TrackingPoint : ITrackingPoint
    {
        private readonly ITextVersion version;
        private readonly int position;

        internal TrackingPoint(ITextSnapshot snapshot, int position, PointTrackingMode mode) : this(snapshot.Version, position, mode) { }
        internal TrackingPoint(ITextVersion version, int position, PointTrackingMode mode)
        {
            this.version = version;
            this.position = position;
            TrackingMode = mode;
        }

        public ITextBuffer TextBuffer => version.TextBuffer;
        public PointTrackingMode TrackingMode { get; }
        public TrackingFidelityMode TrackingFidelity => TrackingFidelityMode.Forward;
        public SnapshotPoint GetPoint(ITextSnapshot snapshot) => new SnapshotPoint(snapshot, GetPosition(snapshot));
        public int GetPosition(ITextSnapshot snapshot) => GetPosition(snapshot.Version);
        /// <summary>
        /// Tracking only runs forward. Asking for a version older than the one the point was made
        /// on returns the original position, clamped to that version's length. Visual Studio maps
        /// back through the changes.
        /// </summary>
        public int GetPosition(ITextVersion version) => Math.Max(0, Math.Min(version.Length, Tracking.Map(this.version, version, position, TrackingMode == PointTrackingMode.Positive)));
        public char GetCharacter(ITextSnapshot snapshot) => snapshot[GetPosition(snapshot)];
    }

    public class TrackingSpan : ITrackingSpan
    {
        private readonly ITextVersion version;
        private readonly Span span;

        internal TrackingSpan(ITextSnapshot snapshot, Span span, SpanTrackingMode mode) : this(snapshot.Version, span, mode) { }
        internal TrackingSpan(ITextVersion version, Span span, SpanTrackingMode mode)
        {
            this.version = version;
            this.span = span;
            TrackingMode = mode;
        }

        public ITextBuffer TextBuffer => version.TextBuffer;
        public SpanTrackingMode TrackingMode { get; }
        public TrackingFidelityMode TrackingFidelity => TrackingFidelityMode.Forward;

        public SnapshotSpan GetSpan(ITextSnapshot snapshot) => new SnapshotSpan(snapshot, GetSpan(snapshot.Version));

        public Span GetSpan(ITextVersion version)
        {
            bool startPositive = TrackingMode == SpanTrackingMode.EdgeExclusive || TrackingMode == SpanTrackingMode.EdgePositive;
            bool endPositive = TrackingMode == SpanTrackingMode.EdgeInclusive || TrackingMode == SpanTrackingMode.EdgePositive;
            int start = Math.Max(0, Math.Min(version.Length, Tracking.Map(this.version, version, span.Start, startPositive)));
            int end = Math.Max(start, Math.Min(version.Length, Tracking.Map(this.version, version, span.End, endPositive)));
            return Span.FromBounds(start, end);
        }

        public string GetText(ITextSnapshot snapshot) => GetSpan(snapshot).GetText();
        public SnapshotPoint GetStartPoint(ITextSnapshot snapshot) => GetSpan(snapshot).Start;
        public SnapshotPoint GetEndPoint(ITextSnapshot snapshot) => GetSpan(snapshot).End;
    }
}
