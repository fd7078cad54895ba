/*
 * Adds or updates a file's cache entry from an editor, passing its text as a Lazy so GetText runs
 * only when the cache reads the value.
 */
using DotVVM.Framework.Hosting;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    /// <summary>
    /// Extensions methods for convenient IProccessedFileCache methods usage
    /// </summary>
    public static class ProccessedFileCacheExtensions
    {
        public static void AddOrUpdateFileCache(this IProcessedFilesCache cache, string fileName, IDothtmlTextProvider textEditor)
        {
            cache.AddOrUpdateFileCache(fileName, new Lazy<string>(textEditor.GetText), textEditor.Version);
        }

    }
}
