namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;

    /// <summary>
    /// Tokens, SyntaxTree and SyntaxTreeNodes come from one parse of the same text. Version is -1
    /// when that text was read from disk.
    /// </summary>
    public class FileContentData
    {
        /// <summary>
        /// Gets or sets the tokens.
        /// </summary>
        public ImmutableArray<DothtmlToken> Tokens { get; set; }
        /// <summary>
        /// Gets or sets the syntax tree.
        /// </summary>
        public DothtmlRootNode SyntaxTree { get; set; }
        /// <summary>
        /// Gets or sets the syntax tree node list.
        /// </summary>
        public List<DothtmlNode> SyntaxTreeNodes { get; set; }
        /// <summary>
        /// Gets or sets the version of the document (only set when the content is loaded from editor!)
        /// </summary>
        public int Version { get; set; }
    }
}
