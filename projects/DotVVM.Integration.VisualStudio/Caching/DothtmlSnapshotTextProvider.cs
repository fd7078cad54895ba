/*
 * Adapts an editor text snapshot to the DotVVM text provider interface. Length, version number and
 * text reads all go straight to the snapshot passed to the constructor.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.VisualStudio.Text;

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
            // Maps the range's start and length directly onto the snapshot's start-and-length
            // overload.
            return _snapshot.GetText(range.StartPosition, range.Length);
        }

        public DothtmlSnapshotTextProvider(ITextSnapshot snapshot)
        {
            _snapshot = snapshot;
        }
    }
}
