/*
 * Converts buffers, text providers and snapshots into the cache's call that takes a file name,
 * lazy text and version number. Each path ends in the snapshot overload, which narrows to the
 * dothtml snapshot first. GetSyntaxTree looks files up by the same GetFileName path used when
 * adding them.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools;
using Microsoft.Web.Core.Text;
using Microsoft.Web.Editor.Text;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods.Vs
{
	public static class IProcessedFilesCacheExtensionsVs
	{
		public static void AddOrUpdateFileCache(this IProcessedFilesCache cache, ITextBuffer buffer)
		{
			// The file name is evaluated before the dothtml check, and the snapshot may be a
			// projection that the snapshot overload narrows.
			cache.AddOrUpdateFileCache(buffer.GetFileName(), buffer.ThrowIfNotDothtmlBuffer().CurrentSnapshot);
		}
		public static void AddOrUpdateFileCache(this IProcessedFilesCache cache, string fullFileName, ITextProvider textProvider)
		{
			var textProviderNew = textProvider as TextProvider;
			// Only TextProvider is accepted, because its Snapshot is what gets cached.
			if (textProviderNew == null) throw new InvalidOperationException("Unsupported implementation of ITextProvider");
			cache.AddOrUpdateFileCache(fullFileName, textProviderNew.Snapshot);
		}
		
		public static void AddOrUpdateFileCache(this IProcessedFilesCache cache, string fullFileName, ITextSnapshot snapshot)
		{
			var cSnapshot = snapshot.EnsureDothtmlSnapshot();
			// The text is read only when the Lazy is first used; the version number goes along
			// with it.
			cache.AddOrUpdateFileCache(fullFileName, new Lazy<string>(cSnapshot.GetText), cSnapshot.Version.VersionNumber);
		}

		public static DothtmlRootNode GetSyntaxTree(this IProcessedFilesCache cache, ITextBuffer buffer)
		{
			return cache.GetSyntaxTree(buffer.ThrowIfNotDothtmlBuffer().GetFileName());
		}

	}
}
