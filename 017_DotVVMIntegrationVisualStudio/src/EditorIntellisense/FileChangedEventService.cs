/*
 * Keeps one FileChangeTracker per file path and lets callers attach callbacks that run when that
 * tracker raises UpdatedOnDisk.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    [Export]
    public class FileChangedEventService
    {
        private ConcurrentDictionary<string, FileChangeTracker> changeTrackers = new ConcurrentDictionary<string, FileChangeTracker>();

        public void TrackFile(string fileName, Action changed)
        {
            // GetOrAdd reuses a path's existing tracker, but each call adds one more handler, so
            // tracking the same file twice runs both callbacks.
            changeTrackers.GetOrAdd(fileName, CreateChangeTracker)
                .UpdatedOnDisk += (s, e) => changed();
        }

        private FileChangeTracker CreateChangeTracker(string fileName)
        {
            var result = new FileChangeTracker(fileName);
            result.StartFileChangeListeningAsync();
            return result;
        }
    }
}
