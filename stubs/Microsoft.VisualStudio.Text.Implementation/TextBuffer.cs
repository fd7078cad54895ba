// Stand-in for Visual Studio's editor implementation: an in-memory ITextBuffer with versions, edits and change events.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace Microsoft.VisualStudio.Text.Implementation
{
    public class TextBuffer : ITextBuffer
    {
        private TextSnapshot currentSnapshot;
        private TextEdit activeEdit;

        public TextBuffer(IContentType contentType, string text)
        {
            ContentType = contentType ?? throw new ArgumentNullException(nameof(contentType));
            currentSnapshot = new TextSnapshot(this, new TextVersion(this, 0, text?.Length ?? 0, null), text ?? "");
        }

        public PropertyCollection Properties { get; } = new PropertyCollection();
        public IContentType ContentType { get; private set; }
        public ITextSnapshot CurrentSnapshot => currentSnapshot;
        public bool EditInProgress => activeEdit != null;

        // Read-only regions are not kept, so this never fires.
        public event EventHandler<SnapshotSpanEventArgs> ReadOnlyRegionsChanged { add { } remove { } }
        public event EventHandler<TextContentChangedEventArgs> Changed;
        public event EventHandler<TextContentChangedEventArgs> ChangedLowPriority;
        public event EventHandler<TextContentChangedEventArgs> ChangedHighPriority;
        public event EventHandler<TextContentChangingEventArgs> Changing;
        public event EventHandler PostChanged;
        public event EventHandler<ContentTypeChangedEventArgs> ContentTypeChanged;

        public void ChangeContentType(IContentType newContentType, object editTag)
        {
            var before = currentSnapshot;
            ContentType = newContentType;
            currentSnapshot = new TextSnapshot(this, before.TypedVersion.CreateNext(new TextChange[0], before.Length), before.GetText());
            ContentTypeChanged?.Invoke(this, new ContentTypeChangedEventArgs(before, currentSnapshot, before.ContentType, newContentType, editTag));
        }

        /// <summary>
        /// The options and reiteratedVersionNumber arguments are ignored here: every edit reports
        /// EditOptions.None, and every version's ReiteratedVersionNumber equals its VersionNumber.
        /// Visual Studio's buffer applies the options and records the reiterated number.
        /// </summary>
        public ITextEdit CreateEdit(EditOptions options, int? reiteratedVersionNumber, object editTag) => CreateEditCore(editTag);
        public ITextEdit CreateEdit() => CreateEditCore(null);
        public IReadOnlyRegionEdit CreateReadOnlyRegionEdit() => throw new NotSupportedException("Read-only regions are not kept by this stand-in.");

        private TextEdit CreateEditCore(object editTag)
        {
            if (activeEdit != null)
                throw new InvalidOperationException("An edit is already in progress.");
            activeEdit = new TextEdit(this, currentSnapshot, editTag);
            return activeEdit;
        }

        /// <summary>
        /// Both thread checks are empty here, so any thread may edit. In Visual Studio, a buffer
        /// that has been taken over by a thread refuses edit access to other threads.
        /// </summary>
        public void TakeThreadOwnership() { }
        public bool CheckEditAccess() => true;

        public ITextSnapshot Insert(int position, string text)
        {
            using (var e = CreateEdit()) { e.Insert(position, text); return e.Apply(); }
        }

        public ITextSnapshot Delete(Span deleteSpan)
        {
            using (var e = CreateEdit()) { e.Delete(deleteSpan); return e.Apply(); }
        }

        public ITextSnapshot Replace(Span replaceSpan, string replaceWith)
        {
            using (var e = CreateEdit()) { e.Replace(replaceSpan, replaceWith); return e.Apply(); }
        }

        /// <summary>
        /// No read-only regions are kept, so every position and span is writable and every
        /// read-only extent is empty. In Visual Studio, read-only regions make these report true
        /// and block edits.
        /// </summary>
        public bool IsReadOnly(int position) => false;
        public bool IsReadOnly(int position, bool isEdit) => false;
        public bool IsReadOnly(Span span) => false;
        public bool IsReadOnly(Span span, bool isEdit) => false;
        public NormalizedSpanCollection GetReadOnlyExtents(Span span) => new NormalizedSpanCollection();

        internal void EndEdit(TextEdit edit) { if (activeEdit == edit) activeEdit = null; }

        /// <summary>Applies the changes of an edit (positions in the snapshot the edit began on) and raises the change events.</summary>
        internal ITextSnapshot ApplyEdit(TextEdit edit, IList<TextChange> changes)
        {
            activeEdit = null;
            if (changes.Count == 0)
                return currentSnapshot;
            var before = currentSnapshot;
            var args0 = new TextContentChangingEventArgs(before, edit.EditTag, (o) => { });
            Changing?.Invoke(this, args0);
            if (args0.Canceled)
                return currentSnapshot;

            var text = new System.Text.StringBuilder(before.GetText());
            var ordered = changes.OrderBy(c => c.OldPosition).ToList();
            int delta = 0;
            var normalized = new List<TextChange>();
            foreach (var c in ordered)
            {
                text.Remove(c.OldPosition + delta, c.OldLength);
                text.Insert(c.OldPosition + delta, c.NewText);
                normalized.Add(new TextChange(c.OldPosition, c.OldPosition + delta, c.OldText, c.NewText));
                delta += c.Delta;
            }
            currentSnapshot = new TextSnapshot(this, before.TypedVersion.CreateNext(normalized, text.Length), text.ToString());
            var args = new TextContentChangedEventArgs(before, currentSnapshot, EditOptions.None, edit.EditTag);
            ChangedHighPriority?.Invoke(this, args);
            Changed?.Invoke(this, args);
            ChangedLowPriority?.Invoke(this, args);
            PostChanged?.Invoke(this, EventArgs.Empty);
            return currentSnapshot;
        }

        /// <summary>Replaces the whole text (used by stand-ins that regenerate a buffer).</summary>
        public ITextSnapshot SetText(string text) => Replace(new Span(0, currentSnapshot.Length), text ?? "");
    }
}
