/*
 * Adapts a Visual Studio text snapshot to the parser's text provider interface, passing length,
 * version number and text reads straight through to the snapshot given at construction.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.VisualStudio.Text;
using System;

namespace DotVVM.Integration.VisualStudio.Caching
{
    public class DothtmlSnapshotTextProvider : IDothtmlTextProvider
    {
        private readonly ITextSnapshot _snapshot;

        public int Length => _snapshot.Length;

        public int Version => _snapshot.Version.VersionNumber;

        public string GetText()
        {
            return _snapshot.GetText();
        }

        public string GetText(TextRange range)
        {
            // The parser's range supplies start and length, which map directly onto the snapshot's
            // GetText(start, length) overload.
            return _snapshot.GetText(range.StartPosition, range.Length);
        }

        public DothtmlSnapshotTextProvider(ITextSnapshot snapshot)
        {
            _snapshot = snapshot;
        }
    }
}
