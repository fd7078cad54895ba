/*
 * Contract for the per-file cache of tokens and syntax trees. Queries take a file name and return
 * its tokens, tree, node list or version, or the token or node at a cursor position.
 * AddOrUpdateFileCache replaces the parsed data from new text. UpdateFileCache applies one edit to
 * the cached tokens and reports whether it did so.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    public interface IProcessedFilesCache
    {
        ImmutableArray<DothtmlToken> GetTokens(string fullFileName);

        DothtmlToken GetCurrentToken(string fullFileName, int currentCursorPosition);

        int GetCurrentTokenIndex(string fullFileName, int currentCursorPosition);

        void AddOrUpdateFileCache(string fullFileName, Lazy<string> text, int version);

        DothtmlRootNode GetSyntaxTree(string fullFileName);

        DothtmlNode GetCurrentNode(string fullFileName, int currentCursorPosition);

        int GetVersion(string fullFileName);

        List<DothtmlNode> GetSyntaxTreeNodes(string fullFileName);

        bool UpdateFileCache(string fullFileName, IDothtmlTextProvider oldText, IDothtmlTextProvider newText, TextRange oldRange, TextRange newRange);
    }
}
