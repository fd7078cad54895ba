/*
 * Holds a Roslyn syntax tree together with a semantic model and a compilation so the three travel
 * as one object; nothing ties or checks them against each other.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Diagnostics.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.SyntaxTreeMetadata
{
    public class SyntaxTreeInfo
    {
        public SyntaxTree Tree { get; set; }

        public SemanticModel SemanticModel { get; set; }

        public Compilation Compilation { get; set; }
    }
}
