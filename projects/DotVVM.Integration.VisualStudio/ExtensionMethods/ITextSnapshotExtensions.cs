/*
 * Returns the dothtml snapshot for a given snapshot, either the snapshot itself or the single
 * direct dothtml source of a projection snapshot. It throws when neither exists.
 */
using System;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class ITextSnapshotExtensions
    {
        public static ITextSnapshot EnsureDothtmlSnapshot(this ITextSnapshot snapshot)
        {
            if (snapshot.ContentType.Is("dothtml"))
                return snapshot;

            var foundSourceSnapshot = (snapshot as Microsoft.VisualStudio.Text.Projection.IProjectionSnapshot)?
                .SourceSnapshots?
                .SingleOrDefault(ss => ss.ContentType.Is("dothtml"));
            if (foundSourceSnapshot != null)
                return foundSourceSnapshot;

            throw new InvalidOperationException("Could not ensure Dothtml Snapshot from provided snapshot.");
        }
    }
}
