/*
 * Wraps a fixed string and version number as a text provider. Range reads use Substring, so a
 * range outside the string throws ArgumentOutOfRangeException.
 */
using DotVVM.Framework.Compilation.Parser;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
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
            return Text.Substring(range.StartPosition, range.Length);
        }
    }
}
