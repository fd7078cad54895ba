/*
 * Provides helpers for navigating Visual Studio text buffers, including projection buffers whose
 * text comes from source buffers. GetSourceTextBuffers flattens a projection graph, and
 * GetTextDocument and GetFileName search that list for the backing document. The content-type
 * lookups accept either the buffer itself or one of its direct sources. Position helpers build
 * points in the current snapshot and map them up to a view's top buffer. Property helpers store
 * and read typed values in the buffer's property bag.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Projection;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class ITextBufferExtensions
    {
        public const string TextBufferProjectionSpansProperty = "TextBufferProjectionSpansProperty";
        public const string TextBufferProjectionBuffersProperty = "TextBufferProjectionBuffersProperty";

        /// <summary>
        /// The first call adds the key with a null value if it is absent, and the indexer then
        /// stores value, replacing any earlier entry.
        /// </summary>
        public static void SetProperty<T>(this ITextBuffer buffer, object key, T value) where T : class
        {
            buffer.Properties.GetOrCreateSingletonProperty<T>(key, () => null);
            buffer.Properties[key] = value;
        }

        /// <summary>
        /// Throws if the key was never set; returns null if the stored object is not a T.
        /// </summary>
        public static T GetProperty<T>(this ITextBuffer buffer, object key) where T : class
        {
            return buffer.Properties.GetProperty(key) as T;
        }

        /// <summary>
        /// Resolves the path from the first buffer in the projection graph that carries an
        /// ITextDocument and converts backslashes, so "C:\a\b.dothtml" becomes "C:/a/b.dothtml". A
        /// null buffer, no document or no path yields "no-name".
        /// </summary>
        public static string GetFileName(this ITextBuffer textBuffer) 
            => textBuffer?.GetTextDocument()?.FilePath?.Replace('\\', '/') ?? "no-name";

        /// <summary>
        /// Checks the buffer itself first, then its sources in breadth-first order, and returns the
        /// first document found.
        /// </summary>
        public static ITextDocument GetTextDocument(this ITextBuffer textBuffer)
        {
            if (textBuffer == null)
                return null;
            foreach (var buffer in textBuffer.GetSourceTextBuffers())
            {
                if (buffer != null && buffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument document))
                {
                    return document;
                }
            }
            return null;
        }

        /// <summary>
        /// Only direct source buffers are searched, not deeper levels. SingleOrDefault throws if
        /// two direct sources share the content type. It returns null for a non-projection buffer
        /// that does not match.
        /// </summary>
        public static ITextBuffer GetSpecificBuffer(this ITextBuffer buffer, string contentType)
        {
            if (buffer.ContentType.Is(contentType))
                return buffer;

            var projectionBuffer = buffer as IProjectionBuffer;
            if(projectionBuffer is IProjectionBuffer)
            {
                return projectionBuffer.SourceBuffers?.SingleOrDefault(b => b.ContentType.Is(contentType));
            }
            return null;
        }

        public static ITextBuffer GetDothtmlBuffer(this ITextBuffer buffer)
        {
            return buffer.GetSpecificBuffer("dothtml");
        }

        /// <summary>
        /// Accepts a dothtml buffer or a projection buffer with at least one direct dothtml source.
        /// Otherwise it breaks into an attached debugger before throwing, and it returns the buffer
        /// for chaining.
        /// </summary>
        public static ITextBuffer ThrowIfNotDothtmlBuffer(this ITextBuffer buffer)
        {
            var projectionBuffer = buffer as IProjectionBuffer;
            if (!(buffer.ContentType.Is("dothtml") || (projectionBuffer is IProjectionBuffer && projectionBuffer.SourceBuffers?.Any(b => b.ContentType.Is("dothtml")) == true)))
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                throw new InvalidOperationException("TextBuffer must have conten type: dothtml");
            }
            return buffer;
        }

        

        public static bool IsDotvvmContentType(this ITextView textView)
        {
            return textView.TextBuffer.GetDothtmlBuffer() != null;
        }

        /// <summary>
        /// Builds a breadth-first, duplicate-free list that starts with the buffer itself. The
        /// index loop rereads Count, so buffers appended during the walk are also expanded. The
        /// Contains check stops a shared or cyclic source from being added twice. For example, P
        /// with sources A and C, where A projects B, gives [P, A, C, B].
        /// </summary>
        public static IList<ITextBuffer> GetSourceTextBuffers(this ITextBuffer textBuffer)
        {
            var list = new List<ITextBuffer>();
            list.Add(textBuffer);
            for (int i = 0; i < list.Count; i++)
            {
                var buffer = list[i] as IProjectionBuffer;
                if (buffer != null)
                {
                    foreach (var b in buffer.SourceBuffers)
                    {
                        if (!list.Contains(b))
                        {
                            list.Add(b);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Confirms that the current text at the location still equals its recorded text before a
        /// rename. The comparison is ordinal; on a mismatch it throws with both strings, and
        /// otherwise returns the buffer for chaining.
        /// </summary>
        public static ITextBuffer ThrowOnInvalidLocation(this ITextBuffer textBuffer, DothtmlReferenceLocation location)
        {
            var originalText = textBuffer.CurrentSnapshot.GetText(location.StartPosition, location.Length);
            if (!originalText.Equals(location.OriginalText))
            {
                throw new InvalidOperationException($"Could not rename location ({location.StartPosition}..{location.EndPosition}) in file {location.FilePath}. Expected text: {location.OriginalText}, found {originalText}.");
            }
            return textBuffer;
        }

        public static SnapshotPoint GetCurrentSnapshotPoint(this ITextBuffer textBuffer, int bufferPosition)
        {
            return new SnapshotPoint(textBuffer.CurrentSnapshot, bufferPosition);
        }

        /// <summary>
        /// Maps a point in this buffer up to the view's top buffer and returns null when the point
        /// is not visible there. Predecessor affinity chooses the earlier side where two projected
        /// spans meet. The SnapshotPoint converts implicitly to its int position.
        /// </summary>
        public static int? TryGetPositionInView(this ITextBuffer textBuffer, int bufferPosition, ITextView textView)
        {
            var snapshotPoint = textBuffer.GetCurrentSnapshotPoint(bufferPosition);

            var newSnapshotPoint = textView.BufferGraph.MapUpToBuffer(snapshotPoint, PointTrackingMode.Positive,
                PositionAffinity.Predecessor, textView.TextBuffer);
            return newSnapshotPoint;
        }

    }
}
