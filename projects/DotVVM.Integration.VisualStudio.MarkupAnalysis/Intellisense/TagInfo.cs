using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense
{
    /// <summary>
    /// Carries <see cref="ITextRange"/>
    /// </summary>
    public record TagInfo
    {
        /// <summary>
        /// <see cref="TextRange"/>
        /// </summary>
        public TextRange Range { get; }

        public TagInfo(TextRange range)
        {
            Range = range;
        }

        /// <summary>
        /// <see cref="Range"/>
        /// </summary>
        public override string ToString()
        {
            // The fallback means ToString never returns null.
            return Range.ToDisplayString() ?? "";
        }
    }
}
