/*
 * Abstracts a versioned text snapshot with its length, full text and range slices.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    using DotVVM.Framework.Compilation.Parser;

    public interface IDothtmlTextProvider
    {
        int Length { get; }

        int Version { get; }

        string GetText();

        string GetText(TextRange range);
    }
}
