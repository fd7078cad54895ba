using DotVVM.Framework.Compilation.Parser;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    /// <summary>
    /// Says which ends of a text range count as inside it when a position is tested against it.
    /// </summary>
    public enum TextRangeInclusion
    {
        Start,
        End,
        StartAndEnd,
        InnerOnly
    }
}
