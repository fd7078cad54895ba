/*
 * A located occurrence of a symbol name in a dothtml file. Its positions are fixed once built, and
 * only OriginalText can be changed later.
 */
using DotVVM.Framework.Compilation.Parser;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References
{
    public struct DothtmlReferenceLocation : ITextRange
    {
        public DothtmlReferenceLocation(int start, int lenght, string text, string fileName)
        {
            StartPosition = start;
            Length = lenght;
            // Computed once, so start 125 with length 4 gives an end of 129.
            EndPosition = StartPosition + Length;
            FilePath = fileName;
            OriginalText = text;
        }

        public int StartPosition { get; }
        public int EndPosition { get; }
        public int Length { get; }
        public string FilePath { get; }

        public string OriginalText { get; set; }
    }
}
