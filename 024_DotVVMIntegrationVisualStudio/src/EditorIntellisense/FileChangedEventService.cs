/*
 * Keeps one FileChangeTracker per file name for all callers and runs the registered callbacks when
 * that tracker raises UpdatedOnDisk. A tracker starts listening as soon as it is created, and each
 * TrackFile call attaches another handler, even for a file that is already tracked.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using JetBrains.Annotations;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    [Export]
    public class FileChangedEventService
    {
        ConcurrentDictionary<string, FileChangeTracker> changeTrackers = new ConcurrentDictionary<string, FileChangeTracker>();

        public void TrackFile(string fileName, Action changed)
        {
             var tracker = changeTrackers.GetOrAdd(fileName, CreateChangeTracker);
             tracker.UpdatedOnDisk += (s, e) => { changed(); };
        }

        FileChangeTracker CreateChangeTracker([NotNull] string fileName)
        {
            var tracker = new FileChangeTracker(fileName);
            tracker.StartFileChangeListeningAsync();
            return tracker;
        }
    }
}
