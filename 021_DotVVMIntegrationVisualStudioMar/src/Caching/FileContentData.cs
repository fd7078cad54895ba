/*
 * Holds one file's token array, root node, flattened node list and version; the setters let the
 * cache change the version and tokens in place.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    public class FileContentData
    {
        public ImmutableArray<DothtmlToken> Tokens { get; set; }

        public DothtmlRootNode SyntaxTree { get; set; }

        public List<DothtmlNode> SyntaxTreeNodes { get; set; }

        public int Version { get; set; }
    }
}
