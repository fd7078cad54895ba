/*
 * Extends the per-file markup context with a cursor offset, so editor features can ask the shared
 * processed-files cache for the token index, token and syntax node at that offset. Each of the
 * three lookups calls the cache again on every access, keyed by file name and cursor position, and
 * nothing besides the position is stored here.
 */
using Microsoft.CodeAnalysis;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense
{
    public class DothtmlEditorContext: DothtmlFileContext
    {
        public DothtmlEditorContext(string fileName, string projectFileName, int cursorPosition, Project project, DotvvmConfiguration configuration,
            DesignTimeControlResolver controlResolver, DesignTimeTree controlTree, IProcessedFilesCache processedFilesCache)
            : base(fileName, projectFileName, project, configuration, controlResolver, controlTree, processedFilesCache)
        {
            CursorPosition = cursorPosition;
        }

        /// <summary>
        /// Set once at construction, so one context describes one cursor position.
        /// </summary>
        public int CursorPosition { get; }

        public int CurrentTokenIndex => ProcessedFilesCache.GetCurrentTokenIndex(FileName, CursorPosition);

        public DothtmlNode CurrentNode => ProcessedFilesCache.GetCurrentNode(FileName, CursorPosition);

        public DothtmlToken CurrentToken => ProcessedFilesCache.GetCurrentToken(FileName, CursorPosition);
    }
}
