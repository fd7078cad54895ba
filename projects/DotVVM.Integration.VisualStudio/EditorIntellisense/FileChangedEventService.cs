/*
 * Keeps one FileChangeTracker per file name, created and started on first request, and runs the
 * given callback whenever that tracker reports the file updated on disk.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    [Export]
    public class FileChangedEventService
    {
        private ConcurrentDictionary<string, FileChangeTracker> changeTrackers = new ConcurrentDictionary<string, FileChangeTracker>();

        public void TrackFile(string fileName, Action changed)
        {
            // Each call adds another handler, so tracking the same file twice runs both callbacks
            // on one change.
            changeTrackers.GetOrAdd(fileName, CreateChangeTracker).UpdatedOnDisk += (s,e) => { changed(); };
        }

        private FileChangeTracker CreateChangeTracker(string fileName)
        {
            var tracker = new FileChangeTracker(fileName);
            tracker.StartFileChangeListeningAsync();
            return tracker;
        }
    }
}
