/*
 * Mutable holder grouping a syntax tree, semantic model and compilation, which nothing here checks
 * belong together.
 */
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.SyntaxTreeMetadata
{
    public class SyntaxTreeInfo
    {
        public SyntaxTree Tree { get; set; }
        public SemanticModel SemanticModel { get; set; }
        public Compilation Compilation { get; set; }
    }
}
