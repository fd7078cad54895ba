/*
 * Feeds the processed-files cache from editor objects. The buffer and text-provider overloads
 * reduce to a snapshot, and the snapshot overload passes the cache a lazily read text and the
 * snapshot version. GetSyntaxTree looks the tree up by the buffer's file name after checking that
 * the buffer is dothtml.
 */
using System.Diagnostics.CodeAnalysis;
using DotVVM.Integration.VisualStudio.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Shared.Editor.Text;
using Microsoft.WebTools.Languages.Shared.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods.Vs
{
	public static class IProcessedFilesCacheExtensionsVs
	{
		public static void AddOrUpdateFileCache(this IProcessedFilesCache cache, ITextBuffer buffer)
		{
			// Arguments run left to right, so the file name is read before the dothtml check can
			// throw.
			cache.AddOrUpdateFileCache(
				buffer.GetFileName(),
				buffer.ThrowIfNotDothtmlBuffer().CurrentSnapshot);
		}

		public static void AddOrUpdateFileCache(this IProcessedFilesCache cache,
			string fullFileName, ITextProvider? textProvider)
		{
			// Only providers that convert to a snapshot-backed provider are accepted; others cause
			// the exception below.
			var snapshotTextProvider = textProvider.AsTextProviderSafe();
			if (snapshotTextProvider == null)
			{
				throw new System.InvalidOperationException("Unsupported implementation of ITextProvider");
			}
			cache.AddOrUpdateFileCache(fullFileName, snapshotTextProvider.Snapshot);
		}

		public static void AddOrUpdateFileCache(this IProcessedFilesCache cache,
			string fullFileName, ITextSnapshot snapshot)
		{
			ITextSnapshot dothtmlSnapshot = snapshot.EnsureDothtmlSnapshot();
			// The Lazy defers copying the whole document into a string until the cache asks for
			// it. The version number is cast to uint.
			cache.AddOrUpdateFileCache(fullFileName, new System.Lazy<string>(dothtmlSnapshot.GetText),
				(uint)dothtmlSnapshot.Version.VersionNumber);
		}

		/// <summary>
		/// Gets the file info with its text-buffer.
		/// </summary>
		/// <param name="cache">The cache</param>
		/// <param name="buffer">Text buffer of the file.</param>
		/// <exception cref="System.InvalidOperationException">Thrown when the buffer isn't dothtml.</exception>
		public static Framework.Compilation.Parser.Dothtml.Parser.DothtmlRootNode? GetSyntaxTree(this IProcessedFilesCache cache, ITextBuffer buffer)
		{
			return cache.GetSyntaxTree(buffer.ThrowIfNotDothtmlBuffer().GetFileName());
		}
	}
}
