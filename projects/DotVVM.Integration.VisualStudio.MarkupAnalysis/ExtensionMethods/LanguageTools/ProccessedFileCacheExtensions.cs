/*
 * Hands the text of an IDothtmlTextProvider to the cache's AddOrUpdateFileCache overload that
 * takes a lazily read text and a version, so the editor text is fetched only when needed.
 */
using System;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    public static class ProccessedFileCacheExtensions
    {
        public static void AddOrUpdateFileCache(this IProcessedFilesCache cache, string fileName, IDothtmlTextProvider textEditor)
        {
            // The version is read right away, but GetText runs only when the Lazy value is first
            // requested, if ever.
            cache.AddOrUpdateFileCache(fileName, new Lazy<string>(textEditor.GetText), textEditor.Version);
        }
    }
}
