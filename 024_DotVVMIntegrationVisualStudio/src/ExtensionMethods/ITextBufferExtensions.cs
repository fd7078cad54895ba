/*
 * Helpers for editor text buffers: typed property storage, file path lookup, picking the dothtml
 * buffer out of a projection, and guard checks that throw. GetFileName is the path source for
 * other helpers in this document, and the cache extensions use ThrowIfNotDothtmlBuffer before they
 * read a snapshot. GetSpecificBuffer and ThrowIfNotDothtmlBuffer both accept a matching buffer or
 * a projection with matching source buffers.
 */
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Diagnostics;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Projection;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class ITextBufferExtensions
	{
		/// <summary>
		/// Property keys whose string value is their own name, via nameof.
		/// </summary>
		public const string TextBufferProjectionSpansProperty = nameof(TextBufferProjectionSpansProperty);

		public const string TextBufferProjectionBuffersProperty = nameof(TextBufferProjectionBuffersProperty);

		public static void SetProperty<T>(this ITextBuffer buffer, object key, T value) where T : class 
		{
			// Creates the entry with null if it is missing, then overwrites it, so afterwards the
			// key maps to value, which may be null.
			buffer.Properties.GetOrCreateSingletonProperty(key, () => default(T));
			buffer.Properties[key] = value;
		}

		public static T GetProperty<T>(this ITextBuffer buffer, object key) where T : class
		{
			var something = buffer.Properties.GetProperty(key);
			// A stored value of another type comes back as null because of the as cast.
			return something as T;
		}
		
		public static string GetFileName(this ITextBuffer buffer)
		{
			IVsTextBuffer vsTextBuffer;
			//get the VsTextBuffer from the textbuffer using the properties
			buffer.Properties.TryGetProperty(typeof(IVsTextBuffer), out vsTextBuffer);

			// Buffers without an IVsTextBuffer return the literal "no-name"; those with one that
			// is not an IPersistFileFormat return null.
			if (vsTextBuffer != null)
			{
				string fileName = null;

				var persist = vsTextBuffer as IPersistFileFormat;
				if (persist != null)
				{
					uint iface;
					//get the path to the underlying file for this view
					persist.GetCurFile(out fileName, out iface);
				}
				// Normalises separators, e.g. C:\Web\Views\a.dothtml becomes
				// C:/Web/Views/a.dothtml, so the path matches the keys used elsewhere.
				return fileName?.Replace('\\', '/');
			}
			return "no-name";
		}
		
		public static ITextBuffer GetSpecificBuffer(this ITextBuffer buffer, string contentType)
		{
			if (buffer.ContentType.Is(contentType))
			{
				return buffer;
			}
			// SingleOrDefault throws if more than one source buffer has the content type, and
			// returns null if none does.
			var projBuffer = buffer as IProjectionBuffer;
			if (buffer is IProjectionBuffer)
			{
				var sourceBuffers = projBuffer.SourceBuffers;
				if (sourceBuffers == null)
				{
					return null;
				}
				return sourceBuffers.SingleOrDefault(b => b.ContentType.Is(contentType));
			}
			return null;
		}

		public static ITextBuffer GetDothtmlBuffer(this ITextBuffer buffer)
		{
			return buffer.GetSpecificBuffer("dothtml");
		}

		public static ITextBuffer ThrowIfNotDothtmlBuffer(this ITextBuffer buffer)
		{
			var projBuffer = buffer as IProjectionBuffer;
			// Accepts a dothtml buffer, or a projection with at least one dothtml source; unlike
			// GetSpecificBuffer, several dothtml sources pass.
			if (!buffer.ContentType.Is("dothtml") && !(buffer is IProjectionBuffer && (projBuffer.SourceBuffers?.Any(b => b.ContentType.Is("dothtml")) ?? false)))
			{
				// Pauses a debugger that is attached before the exception is thrown.
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
				throw new InvalidOperationException("TextBuffer must have conten type: dothtml");
			}
			return buffer;
		}

		public static ITextBuffer ThrowOnInvalidLocation(this ITextBuffer textBuffer, DothtmlReferenceLocation location)
		{
			// Reads the current text at the stored start and length and compares it exactly; e.g.
			// "Name" stored but "name" found throws.
			var currentText = textBuffer.CurrentSnapshot.GetText(location.StartPosition, location.Length);
			if (!currentText.Equals(location.OriginalText))
			{
				throw new InvalidOperationException($"Could not rename location ({location.StartPosition}..{location.EndPosition}) in file {location.FilePath}. Expected text: {location.OriginalText}, found {currentText}.");
			}
			return textBuffer;
		}
	}
}
