// Stand-in for Visual Studio's editor implementation: a minimal ITextView over one buffer (caret, selection, an identity
// buffer graph), enough for the example host and the commands that read the caret or selection. No layout or rendering.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Projection;
using Microsoft.VisualStudio.Utilities;

namespace Microsoft.VisualStudio.Text.Implementation
{
    public class TextView : ITextView, ITextDataModel
    {
        public TextView(ITextBuffer textBuffer, params string[] roles)
        {
            TextBuffer = textBuffer;
            Roles = new TextViewRoleSet(roles);
            Caret = new TextCaret(this);
            Selection = new TextSelection(this);
            BufferGraph = new SingleBufferGraph(textBuffer);
        }

        public PropertyCollection Properties { get; } = new PropertyCollection();
        public ITextBuffer TextBuffer { get; }
        public ITextSnapshot TextSnapshot => TextBuffer.CurrentSnapshot;
        /// <summary>
        /// The visual snapshot is the buffer's current snapshot, because no projection or elision
        /// buffers sit above it. In Visual Studio it comes from the view's visual buffer.
        /// </summary>
        public ITextSnapshot VisualSnapshot => TextBuffer.CurrentSnapshot;
        public ITextCaret Caret { get; }
        public ITextSelection Selection { get; }
        public IBufferGraph BufferGraph { get; }
        public ITextDataModel TextDataModel => this;
        public ITextViewRoleSet Roles { get; }
        public bool IsClosed { get; private set; }
        public event EventHandler Closed;

        public void Close()
        {
            IsClosed = true;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        IContentType ITextDataModel.ContentType => TextBuffer.ContentType;
        ITextBuffer ITextDataModel.DocumentBuffer => TextBuffer;
        ITextBuffer ITextDataModel.DataBuffer => TextBuffer;
        /// <summary>
        /// This event never fires here, even when the buffer's content type changes. Visual
        /// Studio's data model raises it then.
        /// </summary>
        event EventHandler<TextDataModelContentTypeChangedEventArgs> ITextDataModel.ContentTypeChanged { add { } remove { } }

        /// <summary>
        /// The layout, viewport, scrolling, options and focus members throw NotSupportedException,
        /// and the layout, viewport, hover and focus events never fire, since this view has no
        /// rendering. In Visual Studio they report and raise the state of the rendered view.
        /// </summary>
        bool global::Microsoft.VisualStudio.Text.Editor.ITextView.InLayout => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.Editor.IViewScroller global::Microsoft.VisualStudio.Text.Editor.ITextView.ViewScroller => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.Editor.ITextViewLineCollection global::Microsoft.VisualStudio.Text.Editor.ITextView.TextViewLines => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.ITrackingSpan global::Microsoft.VisualStudio.Text.Editor.ITextView.ProvisionalTextHighlight { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.Editor.ITextViewModel global::Microsoft.VisualStudio.Text.Editor.ITextView.TextViewModel => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextView.MaxTextRightCoordinate => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextView.ViewportLeft { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        double global::Microsoft.VisualStudio.Text.Editor.ITextView.ViewportTop => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextView.ViewportRight => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextView.ViewportBottom => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextView.ViewportWidth => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextView.ViewportHeight => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextView.LineHeight => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.Editor.IEditorOptions global::Microsoft.VisualStudio.Text.Editor.ITextView.Options => throw new System.NotSupportedException();
        bool global::Microsoft.VisualStudio.Text.Editor.ITextView.IsMouseOverViewOrAdornments => throw new System.NotSupportedException();
        bool global::Microsoft.VisualStudio.Text.Editor.ITextView.HasAggregateFocus => throw new System.NotSupportedException();
        event global::System.EventHandler<global::Microsoft.VisualStudio.Text.Editor.TextViewLayoutChangedEventArgs> global::Microsoft.VisualStudio.Text.Editor.ITextView.LayoutChanged { add { } remove { } }
        event global::System.EventHandler global::Microsoft.VisualStudio.Text.Editor.ITextView.ViewportLeftChanged { add { } remove { } }
        event global::System.EventHandler global::Microsoft.VisualStudio.Text.Editor.ITextView.ViewportHeightChanged { add { } remove { } }
        event global::System.EventHandler global::Microsoft.VisualStudio.Text.Editor.ITextView.ViewportWidthChanged { add { } remove { } }
        event global::System.EventHandler<global::Microsoft.VisualStudio.Text.Editor.MouseHoverEventArgs> global::Microsoft.VisualStudio.Text.Editor.ITextView.MouseHover { add { } remove { } }
        event global::System.EventHandler global::Microsoft.VisualStudio.Text.Editor.ITextView.LostAggregateFocus { add { } remove { } }
        event global::System.EventHandler global::Microsoft.VisualStudio.Text.Editor.ITextView.GotAggregateFocus { add { } remove { } }
        void global::Microsoft.VisualStudio.Text.Editor.ITextView.DisplayTextLineContainingBufferPosition(global::Microsoft.VisualStudio.Text.SnapshotPoint bufferPosition, double verticalDistance, global::Microsoft.VisualStudio.Text.Editor.ViewRelativePosition relativeTo) => throw new System.NotSupportedException();
        void global::Microsoft.VisualStudio.Text.Editor.ITextView.DisplayTextLineContainingBufferPosition(global::Microsoft.VisualStudio.Text.SnapshotPoint bufferPosition, double verticalDistance, global::Microsoft.VisualStudio.Text.Editor.ViewRelativePosition relativeTo, double? viewportWidthOverride, double? viewportHeightOverride) => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.SnapshotSpan global::Microsoft.VisualStudio.Text.Editor.ITextView.GetTextElementSpan(global::Microsoft.VisualStudio.Text.SnapshotPoint point) => throw new System.NotSupportedException();
        void global::Microsoft.VisualStudio.Text.Editor.ITextView.QueueSpaceReservationStackRefresh() => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.Formatting.ITextViewLine global::Microsoft.VisualStudio.Text.Editor.ITextView.GetTextViewLineContainingBufferPosition(global::Microsoft.VisualStudio.Text.SnapshotPoint bufferPosition) => throw new System.NotSupportedException();
    }

    public class TextViewRoleSet : ITextViewRoleSet
    {
        private readonly HashSet<string> roles;
        public TextViewRoleSet(IEnumerable<string> roles) { this.roles = new HashSet<string>(roles ?? new string[0], StringComparer.OrdinalIgnoreCase); }
        public bool Contains(string textViewRole) => roles.Contains(textViewRole);
        public bool ContainsAll(IEnumerable<string> textViewRoles) => textViewRoles.All(Contains);
        public bool ContainsAny(IEnumerable<string> textViewRoles) => textViewRoles.Any(Contains);
        public ITextViewRoleSet UnionWith(ITextViewRoleSet roleSet) => new TextViewRoleSet(roles.Concat(roleSet));
        public IEnumerator<string> GetEnumerator() => roles.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A caret that is a tracking point in the view's buffer.</summary>
    public class TextCaret : ITextCaret
    {
        private readonly TextView view;
        private ITrackingPoint point;

        internal TextCaret(TextView view)
        {
            this.view = view;
            point = view.TextSnapshot.CreateTrackingPoint(0, PointTrackingMode.Positive);
        }

        /// <summary>
        /// The affinity is always Successor, because every MoveTo overload drops the affinity it is
        /// given. Visual Studio's caret keeps it.
        /// </summary>
        public CaretPosition Position => new CaretPosition(new VirtualSnapshotPoint(point.GetPoint(view.TextSnapshot)),
            new MappingPointStub(point.GetPoint(view.TextSnapshot)), PositionAffinity.Successor);

        public event EventHandler<CaretPositionChangedEventArgs> PositionChanged;

        public CaretPosition MoveTo(SnapshotPoint bufferPosition)
        {
            var old = Position;
            var inView = bufferPosition.Snapshot.TextBuffer == view.TextBuffer ? bufferPosition.TranslateTo(view.TextSnapshot, PointTrackingMode.Positive) : bufferPosition;
            point = inView.Snapshot.CreateTrackingPoint(inView.Position, PointTrackingMode.Positive);
            var now = Position;
            PositionChanged?.Invoke(this, new CaretPositionChangedEventArgs(view, old, now));
            return now;
        }

        public CaretPosition MoveTo(SnapshotPoint bufferPosition, PositionAffinity caretAffinity) => MoveTo(bufferPosition);
        public CaretPosition MoveTo(SnapshotPoint bufferPosition, PositionAffinity caretAffinity, bool captureHorizontalPosition) => MoveTo(bufferPosition);
        /// <summary>
        /// Virtual spaces are dropped, so the caret lands on the point's buffer position and
        /// InVirtualSpace is always false. Visual Studio can place the caret in virtual space.
        /// </summary>
        public CaretPosition MoveTo(VirtualSnapshotPoint bufferPosition) => MoveTo(bufferPosition.Position);
        public CaretPosition MoveTo(VirtualSnapshotPoint bufferPosition, PositionAffinity caretAffinity) => MoveTo(bufferPosition.Position);
        public CaretPosition MoveTo(VirtualSnapshotPoint bufferPosition, PositionAffinity caretAffinity, bool captureHorizontalPosition) => MoveTo(bufferPosition.Position);
        public bool InVirtualSpace => false;
        /// <summary>
        /// Moves to a view line, and the caret's geometry, visibility and overwrite members, throw
        /// NotSupportedException, since no lines are laid out. Visual Studio moves and measures
        /// against the formatted line.
        /// </summary>
        CaretPosition ITextCaret.MoveTo(Microsoft.VisualStudio.Text.Formatting.ITextViewLine textLine) => throw new NotSupportedException();
        CaretPosition ITextCaret.MoveTo(Microsoft.VisualStudio.Text.Formatting.ITextViewLine textLine, double xCoordinate) => throw new NotSupportedException();
        CaretPosition ITextCaret.MoveTo(Microsoft.VisualStudio.Text.Formatting.ITextViewLine textLine, double xCoordinate, bool captureHorizontalPosition) => throw new NotSupportedException();

        global::Microsoft.VisualStudio.Text.Formatting.ITextViewLine global::Microsoft.VisualStudio.Text.Editor.ITextCaret.ContainingTextViewLine => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextCaret.Left => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextCaret.Width => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextCaret.Right => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextCaret.Top => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextCaret.Height => throw new System.NotSupportedException();
        double global::Microsoft.VisualStudio.Text.Editor.ITextCaret.Bottom => throw new System.NotSupportedException();
        bool global::Microsoft.VisualStudio.Text.Editor.ITextCaret.OverwriteMode => throw new System.NotSupportedException();
        bool global::Microsoft.VisualStudio.Text.Editor.ITextCaret.IsHidden { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        void global::Microsoft.VisualStudio.Text.Editor.ITextCaret.EnsureVisible() => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.Editor.CaretPosition global::Microsoft.VisualStudio.Text.Editor.ITextCaret.MoveToPreferredCoordinates() => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.Editor.CaretPosition global::Microsoft.VisualStudio.Text.Editor.ITextCaret.MoveToNextCaretPosition() => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.Editor.CaretPosition global::Microsoft.VisualStudio.Text.Editor.ITextCaret.MoveToPreviousCaretPosition() => throw new System.NotSupportedException();
    }

    /// <summary>A single-span selection in the view's buffer.</summary>
    public class TextSelection : ITextSelection
    {
        private readonly TextView view;
        private ITrackingSpan span;
        private bool reversed;

        internal TextSelection(TextView view)
        {
            this.view = view;
            span = view.TextSnapshot.CreateTrackingSpan(0, 0, SpanTrackingMode.EdgeExclusive);
        }

        /// <summary>The selected span; an empty selection is where the caret is, as in Visual Studio's editor.</summary>
        private SnapshotSpan Current
        {
            get
            {
                var current = span.GetSpan(view.TextSnapshot);
                return current.IsEmpty ? new SnapshotSpan(view.Caret.Position.BufferPosition, 0) : current;
            }
        }
        public ITextView TextView => view;
        public VirtualSnapshotPoint Start => new VirtualSnapshotPoint(Current.Start);
        public VirtualSnapshotPoint End => new VirtualSnapshotPoint(Current.End);
        public VirtualSnapshotPoint AnchorPoint => reversed ? End : Start;
        public VirtualSnapshotPoint ActivePoint => reversed ? Start : End;
        public bool IsEmpty => Current.IsEmpty;
        public bool IsReversed => reversed;
        /// <summary>
        /// Mode can be set to Box, but the selection stays one stream span, so SelectedSpans always
        /// holds one span. In Visual Studio, a box selection gives one span per line.
        /// </summary>
        public TextSelectionMode Mode { get; set; } = TextSelectionMode.Stream;
        public NormalizedSnapshotSpanCollection SelectedSpans => new NormalizedSnapshotSpanCollection(Current);
        public ReadOnlyCollection<VirtualSnapshotSpan> VirtualSelectedSpans => new ReadOnlyCollection<VirtualSnapshotSpan>(new[] { new VirtualSnapshotSpan(Current) });
        public VirtualSnapshotSpan StreamSelectionSpan => new VirtualSnapshotSpan(Current);
        public event EventHandler SelectionChanged;

        public void Select(SnapshotSpan selectionSpan, bool isReversed)
        {
            var s = selectionSpan.TranslateTo(view.TextSnapshot, SpanTrackingMode.EdgeExclusive);
            span = view.TextSnapshot.CreateTrackingSpan(s.Span, SpanTrackingMode.EdgeExclusive);
            reversed = isReversed;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Virtual spaces on either point are dropped here. Visual Studio keeps them in the
        /// selection.
        /// </summary>
        public void Select(VirtualSnapshotPoint anchorPoint, VirtualSnapshotPoint activePoint)
        {
            var a = anchorPoint.Position; var b = activePoint.Position;
            Select(a <= b ? new SnapshotSpan(a, b) : new SnapshotSpan(b, a), a > b);
        }

        public void Clear()
        {
            span = view.TextSnapshot.CreateTrackingSpan(view.Caret.Position.BufferPosition.Position, 0, SpanTrackingMode.EdgeExclusive);
            reversed = false;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// IsActive and ActivationTracksFocus throw NotSupportedException here. Visual Studio
        /// reports and sets whether the selection is shown as active.
        /// </summary>
        bool global::Microsoft.VisualStudio.Text.Editor.ITextSelection.IsActive { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        bool global::Microsoft.VisualStudio.Text.Editor.ITextSelection.ActivationTracksFocus { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        global::Microsoft.VisualStudio.Text.VirtualSnapshotSpan? global::Microsoft.VisualStudio.Text.Editor.ITextSelection.GetSelectionOnTextViewLine(global::Microsoft.VisualStudio.Text.Formatting.ITextViewLine line) => throw new System.NotSupportedException();
    }

    /// <summary>The buffer graph of a view over one buffer: every mapping is the identity or fails.</summary>
    public class SingleBufferGraph : IBufferGraph
    {
        private readonly ITextBuffer buffer;
        public SingleBufferGraph(ITextBuffer buffer) { this.buffer = buffer; }
        public ITextBuffer TopBuffer => buffer;

        public SnapshotPoint? MapUpToBuffer(SnapshotPoint position, PointTrackingMode trackingMode, PositionAffinity affinity, ITextBuffer targetBuffer)
            => position.Snapshot.TextBuffer == targetBuffer ? position.TranslateTo(targetBuffer.CurrentSnapshot, trackingMode) : (SnapshotPoint?)null;
        public SnapshotPoint? MapDownToBuffer(SnapshotPoint position, PointTrackingMode trackingMode, ITextBuffer targetBuffer, PositionAffinity affinity)
            => position.Snapshot.TextBuffer == targetBuffer ? position.TranslateTo(targetBuffer.CurrentSnapshot, trackingMode) : (SnapshotPoint?)null;
        public SnapshotPoint? MapUpToSnapshot(SnapshotPoint position, PointTrackingMode trackingMode, PositionAffinity affinity, ITextSnapshot targetSnapshot)
            => position.Snapshot.TextBuffer == targetSnapshot.TextBuffer ? position.TranslateTo(targetSnapshot, trackingMode) : (SnapshotPoint?)null;
        public SnapshotPoint? MapDownToSnapshot(SnapshotPoint position, PointTrackingMode trackingMode, ITextSnapshot targetSnapshot, PositionAffinity affinity)
            => position.Snapshot.TextBuffer == targetSnapshot.TextBuffer ? position.TranslateTo(targetSnapshot, trackingMode) : (SnapshotPoint?)null;
        public SnapshotPoint? MapUpToFirstMatch(SnapshotPoint position, PointTrackingMode trackingMode, Predicate<ITextSnapshot> match, PositionAffinity affinity)
            => match(position.Snapshot) ? position : (SnapshotPoint?)null;
        public SnapshotPoint? MapDownToFirstMatch(SnapshotPoint position, PointTrackingMode trackingMode, Predicate<ITextSnapshot> match, PositionAffinity affinity)
            => match(position.Snapshot) ? position : (SnapshotPoint?)null;
        public SnapshotPoint? MapDownToInsertionPoint(SnapshotPoint position, PointTrackingMode trackingMode, Predicate<ITextSnapshot> match)
            => match(position.Snapshot) ? position : (SnapshotPoint?)null;
        public NormalizedSnapshotSpanCollection MapDownToBuffer(SnapshotSpan span, SpanTrackingMode trackingMode, ITextBuffer targetBuffer)
            => span.Snapshot.TextBuffer == targetBuffer ? new NormalizedSnapshotSpanCollection(span.TranslateTo(targetBuffer.CurrentSnapshot, trackingMode)) : new NormalizedSnapshotSpanCollection();
        public NormalizedSnapshotSpanCollection MapUpToBuffer(SnapshotSpan span, SpanTrackingMode trackingMode, ITextBuffer targetBuffer)
            => MapDownToBuffer(span, trackingMode, targetBuffer);
        public NormalizedSnapshotSpanCollection MapDownToSnapshot(SnapshotSpan span, SpanTrackingMode trackingMode, ITextSnapshot targetSnapshot)
            => span.Snapshot.TextBuffer == targetSnapshot.TextBuffer ? new NormalizedSnapshotSpanCollection(span.TranslateTo(targetSnapshot, trackingMode)) : new NormalizedSnapshotSpanCollection();
        public NormalizedSnapshotSpanCollection MapUpToSnapshot(SnapshotSpan span, SpanTrackingMode trackingMode, ITextSnapshot targetSnapshot)
            => MapDownToSnapshot(span, trackingMode, targetSnapshot);
        public NormalizedSnapshotSpanCollection MapDownToFirstMatch(SnapshotSpan span, SpanTrackingMode trackingMode, Predicate<ITextSnapshot> match)
            => match(span.Snapshot) ? new NormalizedSnapshotSpanCollection(span) : new NormalizedSnapshotSpanCollection();
        public NormalizedSnapshotSpanCollection MapUpToFirstMatch(SnapshotSpan span, SpanTrackingMode trackingMode, Predicate<ITextSnapshot> match)
            => MapDownToFirstMatch(span, trackingMode, match);
        public Collection<ITextBuffer> GetTextBuffers(Predicate<ITextBuffer> match) => new Collection<ITextBuffer>(match(buffer) ? new List<ITextBuffer> { buffer } : new List<ITextBuffer>());
        /// <summary>
        /// The tracking mode is ignored: the mapping point always translates with
        /// PointTrackingMode.Positive. Visual Studio tracks it with the mode given.
        /// </summary>
        public IMappingPoint CreateMappingPoint(SnapshotPoint point, PointTrackingMode trackingMode) => new MappingPointStub(point);
        /// <summary>
        /// Mapping spans are not supported here. Visual Studio returns an IMappingSpan for the
        /// span.
        /// </summary>
        public IMappingSpan CreateMappingSpan(SnapshotSpan span, SpanTrackingMode trackingMode) => throw new NotSupportedException();
        public event EventHandler<GraphBuffersChangedEventArgs> GraphBuffersChanged { add { } remove { } }
        public event EventHandler<GraphBufferContentTypeChangedEventArgs> GraphBufferContentTypeChanged { add { } remove { } }
    }

    internal class MappingPointStub : IMappingPoint
    {
        private readonly SnapshotPoint point;
        public MappingPointStub(SnapshotPoint point) { this.point = point; }
        public ITextBuffer AnchorBuffer => point.Snapshot.TextBuffer;
        public IBufferGraph BufferGraph => new SingleBufferGraph(point.Snapshot.TextBuffer);
        public SnapshotPoint? GetPoint(ITextBuffer targetBuffer, PositionAffinity affinity) => targetBuffer == point.Snapshot.TextBuffer ? point.TranslateTo(targetBuffer.CurrentSnapshot, PointTrackingMode.Positive) : (SnapshotPoint?)null;
        public SnapshotPoint? GetPoint(ITextSnapshot targetSnapshot, PositionAffinity affinity) => targetSnapshot.TextBuffer == point.Snapshot.TextBuffer ? point.TranslateTo(targetSnapshot, PointTrackingMode.Positive) : (SnapshotPoint?)null;
        public SnapshotPoint? GetPoint(Predicate<ITextBuffer> match, PositionAffinity affinity) => match(point.Snapshot.TextBuffer) ? point : (SnapshotPoint?)null;
        public SnapshotPoint? GetInsertionPoint(Predicate<ITextBuffer> match) => GetPoint(match, PositionAffinity.Successor);
    }
}
