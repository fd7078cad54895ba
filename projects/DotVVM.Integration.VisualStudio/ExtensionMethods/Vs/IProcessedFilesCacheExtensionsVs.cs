/*
 * Adapts Visual Studio text buffers, text providers and snapshots to IProcessedFilesCache. Each
 * AddOrUpdateFileCache overload narrows its input toward a snapshot, and the snapshot overload
 * hands the cache the file name, a lazily read text and the snapshot's version number.
 */
using System;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Shared.Editor.Text;
using Microsoft.WebTools.Languages.Shared.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods.Vs
{
    public static class IProcessedFilesCacheExtensionsVs
    {
        /// <summary>
        /// Adds or replaces the cache file in the cache.
        /// </summary>
        public static void AddOrUpdateFileCache(this IProcessedFilesCache cache, ITextBuffer buffer)
        {
            // The file name is taken from the buffer itself, and ThrowIfNotDothtmlBuffer is
            // applied before the buffer's current snapshot is read.
            cache.AddOrUpdateFileCache(buffer.GetFileName(), buffer.ThrowIfNotDothtmlBuffer().CurrentSnapshot);
        }

        /// <summary>
        /// Automatically unwraps the <see cref="SnapshotTextProvider"/>. If that fails, throws <see cref="InvalidOperationException"/>.
        /// </summary>
        public static void AddOrUpdateFileCache(this IProcessedFilesCache cache, string fullFileName, ITextProvider textProvider)
        {
            // Only providers that AsTextProviderSafe can unwrap to a snapshot are accepted; a null
            // result ends in InvalidOperationException.
            var snapshot = textProvider.AsTextProviderSafe();
            if (snapshot == null)
            {
                throw new InvalidOperationException("Unsupported implementation of ITextProvider");
            }
            cache.AddOrUpdateFileCache(fullFileName, snapshot.Snapshot);
        }

        public static void AddOrUpdateFileCache(this IProcessedFilesCache cache, string fullFileName, ITextSnapshot snapshot)
        {
            var dothtmlSnapshot = snapshot.EnsureDothtmlSnapshot();
            // Wrapping GetText in Lazy delays reading the whole text until the cache asks for it,
            // while the version number is read immediately.
            cache.AddOrUpdateFileCache(
                fullFileName,
                new Lazy<string>(dothtmlSnapshot.GetText),
                dothtmlSnapshot.Version.VersionNumber);
        }

        public static DothtmlRootNode GetSyntaxTree(this IProcessedFilesCache cache, ITextBuffer buffer)
        {
            return cache.GetSyntaxTree(buffer.ThrowIfNotDothtmlBuffer().GetFileName());
        }
    }
}
