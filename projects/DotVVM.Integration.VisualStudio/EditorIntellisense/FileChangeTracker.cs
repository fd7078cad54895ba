using System;
using System.IO;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    /// <summary>
    /// Watches one file on disk and raises UpdatedOnDisk when it is written, created, renamed or
    /// deleted.
    /// </summary>
    public class FileChangeTracker : IDisposable
    {
        private readonly string filePath;
        private FileSystemWatcher watcher;

        public event EventHandler UpdatedOnDisk;

        public FileChangeTracker(string filePath)
        {
            this.filePath = filePath;
        }

        public Task StartFileChangeListeningAsync()
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (watcher != null || !Directory.Exists(directory))
            {
                return Task.CompletedTask;
            }
            watcher = new FileSystemWatcher(directory, Path.GetFileName(filePath))
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size
            };
            watcher.Changed += OnChanged;
            watcher.Created += OnChanged;
            watcher.Deleted += OnChanged;
            watcher.Renamed += OnChanged;
            watcher.EnableRaisingEvents = true;
            return Task.CompletedTask;
        }

        private void OnChanged(object sender, FileSystemEventArgs e) => UpdatedOnDisk?.Invoke(this, EventArgs.Empty);

        public void Dispose()
        {
            watcher?.Dispose();
            watcher = null;
        }
    }
}
