/*
 * Adapts a web-tools text provider to the DotVVM text provider interface. Whole-text and ranged
 * reads both go through one helper, which reads short ranges from the underlying editor snapshot
 * when one is available.
 */
using System;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.WebTools.Languages.Shared.Editor.Text;
using Microsoft.WebTools.Languages.Shared.Text;
using TextRange = DotVVM.Framework.Compilation.Parser.TextRange;

namespace DotVVM.Integration.VisualStudio.Caching
{
    public class HtmlTextProviderShim : IDothtmlTextProvider
    {
        private readonly ITextProvider provider;

        public int Length => provider.Length;

        public int Version => provider.Version;

        public string GetText()
        {
            return GetText(0, provider.Length);
        }

        public string GetText(TextRange range)
        {
            return GetText(range.StartPosition, range.Length);
        }

        /// <summary>
        /// Example: with Length 1000, a 400-character range passes len * 2 &lt; Length and, if the
        /// provider exposes a snapshot, is read from it; a 600-character range or the whole text
        /// uses GetTextSafe.
        /// </summary>
        private string GetText(int from, int len)
        {
            //if len is small relative to text length
            if (len * 2 < Length)
            {
                if (provider is ITextSnapshotProvider s)
                {
                    return s.Snapshot.GetText(from, len);
                }
            }

            return provider.GetTextSafe(from, len);
        }

        public HtmlTextProviderShim(ITextProvider provider)
        {
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }
    }
}
