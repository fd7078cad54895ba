using DotVVM.Framework.Compilation.Parser;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    /// <summary>
    /// Says which ends of a text range count as inside it when a position is tested against it.
    /// The flags ExcludeStart and ExcludeEnd combine: both together leave only the inner part.
    /// </summary>
    [System.Flags]
    public enum TextRangeInclusion
    {
        StartAndEnd = 0,
        ExcludeStart = 1,
        ExcludeEnd = 2,
        Start = ExcludeEnd,
        ExclusiveEnd = ExcludeEnd,
        End = ExcludeStart,
        InnerOnly = ExcludeStart | ExcludeEnd
    }
}
