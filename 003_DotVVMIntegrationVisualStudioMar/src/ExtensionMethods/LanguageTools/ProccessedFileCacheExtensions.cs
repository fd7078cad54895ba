/*
 * Connects a text provider to the processed-files cache by passing the file name, its version and
 * a Lazy wrapper around GetText. The text is read only when that Lazy is evaluated.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    public static class ProccessedFileCacheExtensions
    {
        #region ----------------- public -----------------
        public static void AddOrUpdateFileCache(this IProcessedFilesCache cache, string fileName,
            IDothtmlTextProvider textEditor)
        {
            cache.AddOrUpdateFileCache(fileName, new Lazy<string>(textEditor.GetText), textEditor.Version);
        }
        #endregion ----------------- public -----------------
    }
}
