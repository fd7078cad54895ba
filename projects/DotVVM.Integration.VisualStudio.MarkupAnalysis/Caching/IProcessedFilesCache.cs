namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using DotVVM.Framework.Compilation.Parser;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;

    /// <summary>
    /// Per-file tokens and syntax trees, keyed by full path. In DotVVMProcessedFilesCache the
    /// getters read and parse the file from disk when it is not cached yet. UpdateFileCache returns
    /// false when the edit was not applied.
    /// </summary>
    public interface IProcessedFilesCache
    {
        /// <summary>
        /// Gets the tokens.
        /// </summary>
        ImmutableArray<DothtmlToken> GetTokens(string fullFileName);

        /// <summary>
        /// Gets the current token.
        /// </summary>
        DothtmlToken GetCurrentToken(string fullFileName, int currentCursorPosition);

        /// <summary>
        /// Gets the index of the current token.
        /// </summary>
        int GetCurrentTokenIndex(string fullFileName, int currentCursorPosition);

        /// <summary>
        /// Adds the or updates the file cache.
        /// </summary>
        void AddOrUpdateFileCache(string fullFileName, Lazy<string> text, int version);

        /// <summary>
        /// Gets the syntax tree.
        /// </summary>
        DothtmlRootNode GetSyntaxTree(string fullFileName);

        /// <summary>
        /// Gets the current node.
        /// </summary>
        DothtmlNode GetCurrentNode(string fullFileName, int currentCursorPosition);

        /// <summary>
        /// Gets the version.
        /// </summary>
        int GetVersion(string fullFileName);

        /// <summary>
        /// Gets the flatten list of all nodes in the source
        /// </summary>
        List<DothtmlNode> GetSyntaxTreeNodes(string fullFileName);

        /// <summary>
        /// Updates the cached data of the file after a text change.
        /// </summary>
        bool UpdateFileCache(string fullFileName, IDothtmlTextProvider oldText, IDothtmlTextProvider newText, TextRange oldRange, TextRange newRange);
    }
}
