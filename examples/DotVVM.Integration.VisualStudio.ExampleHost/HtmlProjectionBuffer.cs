// Stand-in for the HTML editor's projection buffer (content type HTMLXProjection) that a view over a markup file shows:
// the file's buffer and the contained-language buffers are its source buffers. Its text is the file's text (the
// contained buffers map back onto the same ranges), so the text members read and edit the file's buffer; the
// projection's own span editing and snapshots are not kept here.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Projection;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>
    /// Members exist twice where ITextBuffer and the projection interfaces clash: the public ones
    /// pass through to the file's buffer, and the explicit projection ones throw. Which one runs
    /// depends on the static type the caller holds.
    /// </summary>
    public sealed class HtmlProjectionBuffer : IProjectionBuffer
    {
        /// <summary>
        /// The file's buffer, which receives every text read, edit, read-only query and change
        /// subscription. It is also entry 0 of SourceBuffers.
        /// </summary>
        private readonly ITextBuffer diskBuffer;

        public HtmlProjectionBuffer(IContentType contentType, ITextBuffer diskBuffer, IEnumerable<ITextBuffer> containedBuffers)
        {
            ContentType = contentType;
            this.diskBuffer = diskBuffer;
            // The file's buffer comes first, then the contained buffers in the order given. ToList
            // reads the sequence once here, so a lazy sequence is not enumerated again on each
            // read of SourceBuffers.
            SourceBuffers = new[] { diskBuffer }.Concat(containedBuffers).ToList();
        }

        public IList<ITextBuffer> SourceBuffers { get; }
        public IContentType ContentType { get; }
        /// <summary>
        /// This is the projection's own collection, not the file buffer's, so a property stored
        /// here is not found on the file's buffer, and the reverse holds too.
        /// </summary>
        public PropertyCollection Properties { get; } = new PropertyCollection();
        /// <summary>
        /// The snapshot belongs to the file's buffer, so its TextBuffer is that buffer and not this
        /// object. A check like snapshot.TextBuffer == projection is false.
        /// </summary>
        public ITextSnapshot CurrentSnapshot => diskBuffer.CurrentSnapshot;
        public bool EditInProgress => diskBuffer.EditInProgress;

        /// <summary>
        /// The edit is created on the file's buffer, so applying it changes the file and raises
        /// that buffer's events.
        /// </summary>
        public ITextEdit CreateEdit(EditOptions options, int? reiteratedVersionNumber, object editTag) => diskBuffer.CreateEdit(options, reiteratedVersionNumber, editTag);
        public ITextEdit CreateEdit() => diskBuffer.CreateEdit();
        public IReadOnlyRegionEdit CreateReadOnlyRegionEdit() => diskBuffer.CreateReadOnlyRegionEdit();
        public void TakeThreadOwnership() => diskBuffer.TakeThreadOwnership();
        public bool CheckEditAccess() => diskBuffer.CheckEditAccess();
        /// <summary>
        /// The content type stays the one given to the constructor; ContentTypeChanged below never
        /// fires to match.
        /// </summary>
        public void ChangeContentType(IContentType newContentType, object editTag) => throw new NotSupportedException();
        public ITextSnapshot Insert(int position, string text) => diskBuffer.Insert(position, text);
        public ITextSnapshot Delete(Span deleteSpan) => diskBuffer.Delete(deleteSpan);
        public ITextSnapshot Replace(Span replaceSpan, string replaceWith) => diskBuffer.Replace(replaceSpan, replaceWith);
        public bool IsReadOnly(int position) => diskBuffer.IsReadOnly(position);
        public bool IsReadOnly(int position, bool isEdit) => diskBuffer.IsReadOnly(position, isEdit);
        public bool IsReadOnly(Span span) => diskBuffer.IsReadOnly(span);
        public bool IsReadOnly(Span span, bool isEdit) => diskBuffer.IsReadOnly(span, isEdit);
        public NormalizedSpanCollection GetReadOnlyExtents(Span span) => diskBuffer.GetReadOnlyExtents(span);

        /// <summary>
        /// Add and remove go straight to the file's buffer, so the handler is held there. A handler
        /// added through the projection can be removed through either object with the same
        /// delegate.
        /// </summary>
        public event EventHandler<SnapshotSpanEventArgs> ReadOnlyRegionsChanged { add => diskBuffer.ReadOnlyRegionsChanged += value; remove => diskBuffer.ReadOnlyRegionsChanged -= value; }
        public event EventHandler<TextContentChangedEventArgs> Changed { add => diskBuffer.Changed += value; remove => diskBuffer.Changed -= value; }
        public event EventHandler<TextContentChangedEventArgs> ChangedLowPriority { add => diskBuffer.ChangedLowPriority += value; remove => diskBuffer.ChangedLowPriority -= value; }
        public event EventHandler<TextContentChangedEventArgs> ChangedHighPriority { add => diskBuffer.ChangedHighPriority += value; remove => diskBuffer.ChangedHighPriority -= value; }
        public event EventHandler<TextContentChangingEventArgs> Changing { add => diskBuffer.Changing += value; remove => diskBuffer.Changing -= value; }
        public event EventHandler PostChanged { add => diskBuffer.PostChanged += value; remove => diskBuffer.PostChanged -= value; }
        /// <summary>
        /// Handlers are dropped. Since ChangeContentType throws, there is no change to report.
        /// </summary>
        public event EventHandler<ContentTypeChangedEventArgs> ContentTypeChanged { add { } remove { } }

        /// <summary>
        /// Callers holding an IProjectionBuffer or IProjectionBufferBase reference reach this
        /// member, not the public CurrentSnapshot, and get NotSupportedException.
        /// </summary>
        IProjectionSnapshot IProjectionBufferBase.CurrentSnapshot => throw new NotSupportedException("The projection's snapshots are not kept by this stand-in.");
        /// <summary>
        /// Neither event ever fires and handlers are dropped. SourceBuffers is fixed at
        /// construction and has no spans to change.
        /// </summary>
        public event EventHandler<ProjectionSourceSpansChangedEventArgs> SourceSpansChanged { add { } remove { } }
        public event EventHandler<ProjectionSourceBuffersChangedEventArgs> SourceBuffersChanged { add { } remove { } }
        IProjectionSnapshot IProjectionBuffer.InsertSpan(int position, ITrackingSpan spanToInsert) => throw new NotSupportedException();
        IProjectionSnapshot IProjectionBuffer.InsertSpan(int position, string literalSpanToInsert) => throw new NotSupportedException();
        IProjectionSnapshot IProjectionBuffer.InsertSpans(int position, IList<object> spansToInsert) => throw new NotSupportedException();
        IProjectionSnapshot IProjectionBuffer.DeleteSpans(int position, int spansToDelete) => throw new NotSupportedException();
        IProjectionSnapshot IProjectionBuffer.ReplaceSpans(int position, int spansToReplace, IList<object> spansToInsert, EditOptions options, object editTag) => throw new NotSupportedException();
        /// <summary>
        /// These hide ITextBuffer's Insert, Delete and Replace on the projection interfaces. An
        /// edit through an IProjectionBuffer reference throws, while the same call through an
        /// ITextBuffer reference edits the file.
        /// </summary>
        IProjectionSnapshot IProjectionBufferBase.Insert(int position, string text) => throw new NotSupportedException();
        IProjectionSnapshot IProjectionBufferBase.Delete(Span deleteSpan) => throw new NotSupportedException();
        IProjectionSnapshot IProjectionBufferBase.Replace(Span replaceSpan, string replaceWith) => throw new NotSupportedException();
    }

    /// <summary>
    /// A view over the HTML editor's projection: its data model's document buffer is the file's buffer (and so its
    /// content type is the file's), as in Visual Studio's text views. It is the WPF view Visual Studio hands out; under
    /// Mono it has no visual element, and its other WPF members (nothing is shown) are not kept.
    /// </summary>
    public sealed class ProjectionTextView : Microsoft.VisualStudio.Text.Implementation.TextView, Microsoft.VisualStudio.Text.ITextDataModel, Microsoft.VisualStudio.Text.Editor.IWpfTextView
    {
        /// <summary>
        /// The file's buffer, kept apart from the view buffer the base class shows. It only feeds
        /// the data model's document buffer and content type.
        /// </summary>
        private readonly ITextBuffer documentBuffer;

        /// <summary>
        /// The view buffer and roles go to the base view, so TextBuffer and Roles come from there.
        /// For example, a projection buffer here with the file's buffer as documentBuffer makes
        /// DataBuffer the projection and DocumentBuffer the file.
        /// </summary>
        public ProjectionTextView(ITextBuffer viewBuffer, ITextBuffer documentBuffer, params string[] roles) : base(viewBuffer, roles)
        {
            this.documentBuffer = documentBuffer;
        }

        /// <summary>
        /// Read on each call, so it follows the document buffer's current content type, even though
        /// ContentTypeChanged below is never raised.
        /// </summary>
        IContentType Microsoft.VisualStudio.Text.ITextDataModel.ContentType => documentBuffer.ContentType;
        ITextBuffer Microsoft.VisualStudio.Text.ITextDataModel.DocumentBuffer => documentBuffer;
        /// <summary>
        /// The data buffer is the shown buffer, so it differs from DocumentBuffer whenever the two
        /// constructor buffers differ.
        /// </summary>
        ITextBuffer Microsoft.VisualStudio.Text.ITextDataModel.DataBuffer => TextBuffer;
        event EventHandler<Microsoft.VisualStudio.Text.TextDataModelContentTypeChangedEventArgs> Microsoft.VisualStudio.Text.ITextDataModel.ContentTypeChanged { add { } remove { } }
        Microsoft.VisualStudio.Text.Editor.IAdornmentLayer Microsoft.VisualStudio.Text.Editor.IWpfTextView.GetAdornmentLayer(string name) => throw new NotSupportedException();
        Microsoft.VisualStudio.Text.Editor.ISpaceReservationManager Microsoft.VisualStudio.Text.Editor.IWpfTextView.GetSpaceReservationManager(string name) => throw new NotSupportedException();
        Microsoft.VisualStudio.Text.Formatting.IWpfTextViewLine Microsoft.VisualStudio.Text.Editor.IWpfTextView.GetTextViewLineContainingBufferPosition(SnapshotPoint bufferPosition) => throw new NotSupportedException();
        /// <summary>
        /// This returns null rather than throwing, so code that tests for a visual element can go
        /// on. The other WPF members below throw when used.
        /// </summary>
        System.Windows.FrameworkElement Microsoft.VisualStudio.Text.Editor.IWpfTextView.VisualElement => null;
        System.Windows.Media.Brush Microsoft.VisualStudio.Text.Editor.IWpfTextView.Background { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        Microsoft.VisualStudio.Text.Editor.IWpfTextViewLineCollection Microsoft.VisualStudio.Text.Editor.IWpfTextView.TextViewLines { get => throw new NotSupportedException(); }
        Microsoft.VisualStudio.Text.Formatting.IFormattedLineSource Microsoft.VisualStudio.Text.Editor.IWpfTextView.FormattedLineSource { get => throw new NotSupportedException(); }
        Microsoft.VisualStudio.Text.Formatting.ILineTransformSource Microsoft.VisualStudio.Text.Editor.IWpfTextView.LineTransformSource { get => throw new NotSupportedException(); }
        double Microsoft.VisualStudio.Text.Editor.IWpfTextView.ZoomLevel { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// Background and zoom cannot change here, so these handlers are dropped and never called.
        /// </summary>
        event EventHandler<Microsoft.VisualStudio.Text.Editor.BackgroundBrushChangedEventArgs> Microsoft.VisualStudio.Text.Editor.IWpfTextView.BackgroundBrushChanged { add { } remove { } }
        event EventHandler<Microsoft.VisualStudio.Text.Editor.ZoomLevelChangedEventArgs> Microsoft.VisualStudio.Text.Editor.IWpfTextView.ZoomLevelChanged { add { } remove { } }
    }
}
