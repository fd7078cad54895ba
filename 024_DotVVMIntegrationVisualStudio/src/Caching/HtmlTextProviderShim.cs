/*
 * Adapts a web editor text provider to the parser's text provider interface. Both public text
 * reads go through one private helper, which chooses between reading from the underlying snapshot
 * and reading from the provider itself.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.Web.Core.Text;
using Microsoft.Web.Editor.Text;
using System;

namespace DotVVM.Integration.VisualStudio.Caching
{
    public class HtmlTextProviderShim : IDothtmlTextProvider
    {
        private readonly ITextProvider _provider;

        public int Length => _provider.Length;

        public int Version => _provider.Version;

        public string GetText()
        {
            return GetText(0, _provider.Length);
        }

        public string GetText(DotVVM.Framework.Compilation.Parser.TextRange range)
        {
            return GetText(range.StartPosition, range.Length);
        }

        private string GetText(int from, int len)
        {
            // A span shorter than half the document is read from the snapshot when the provider
            // exposes one. For example, 100 characters out of 1000 go to the snapshot. A
            // whole-document read has len equal to Length, so it never takes this branch.
            if (len * 2 < Length && _provider is ITextSnapshotProvider snapProvider)
            {
                return snapProvider.Snapshot.GetText(from, len);
            }
            return _provider.GetText(new Microsoft.Web.Core.Text.TextRange(from, len));
        }

        public HtmlTextProviderShim(ITextProvider provider)
        {
            // A null provider is rejected here, so later reads can use it without checks.
            this._provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }
    }
}
