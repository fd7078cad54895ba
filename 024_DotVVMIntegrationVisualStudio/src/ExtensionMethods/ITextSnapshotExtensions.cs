using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Projection;
using System;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	/// <summary>
	/// Provides methods for manipulating and creating snapshot instances of text buffers.
	/// </summary>
	public static class ITextSnapshotExtensions
	{
		/// <summary>
		/// Ensures the dothtml snapshot.
		/// </summary>
		/// <param name="snapshot">The snapshot to start with (either a dothtml or a projection snapshot).</param>
		/// <returns>A dothtml snapshot.</returns>
		public static ITextSnapshot EnsureDothtmlSnapshot(this ITextSnapshot snapshot)
		{
			// Nested projections are not unwrapped, so only direct source snapshots are inspected.
			if (snapshot.ContentType.Is("dothtml"))
			{
				return snapshot;
			}
			var projection = snapshot as IProjectionSnapshot;
			// SingleOrDefault throws when several source snapshots are dothtml, and returns null
			// (leading to the throw below) when none is.
			ITextSnapshot actualSnapshot = ((snapshot is IProjectionSnapshot) ? projection.SourceSnapshots?.SingleOrDefault((ITextSnapshot ss) => ss.ContentType.Is("dothtml")) : null);
			if (actualSnapshot != null)
			{
				return actualSnapshot;
			}
			throw new InvalidOperationException("Could not ensure Dothtml Snapshot from provided snapshot.");
		}
	}
}
