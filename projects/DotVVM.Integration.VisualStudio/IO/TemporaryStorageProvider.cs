using System;
using System.ComponentModel.Composition;
using System.IO;

namespace DotVVM.Integration.VisualStudio.IO
{
    /// <summary>
    /// Creates uniquely named items under the user's temporary folder.
    /// </summary>
    [Export(typeof(ITemporaryStorageProvider))]
    public class TemporaryStorageProvider : ITemporaryStorageProvider
    {
        public string CreateTemporaryFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public string CreateTemporaryFile() => Path.GetTempFileName();
    }
}
