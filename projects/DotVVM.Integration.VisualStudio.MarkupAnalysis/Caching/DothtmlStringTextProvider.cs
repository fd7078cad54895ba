/*
 * Wraps a fixed string and a version number as a Dothtml text provider.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    using DotVVM.Framework.Compilation.Parser;

    public class DothtmlStringTextProvider : IDothtmlTextProvider
    {
        public DothtmlStringTextProvider(string text, int version)
        {
            Text = text;
            Version = version;
        }

        public string Text { get; }

        public int Version { get; }

        public int Length => Text.Length;

        public string GetText()
        {
            return Text;
        }

        public string GetText(TextRange range)
        {
            // Substring throws ArgumentOutOfRangeException when the range extends past the end of
            // the text.
            return Text.Substring(range.StartPosition, range.Length);
        }
    }
}
