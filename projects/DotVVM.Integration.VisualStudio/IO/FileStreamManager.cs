using System.ComponentModel.Composition;
using System.IO;

namespace DotVVM.Integration.VisualStudio.IO
{
    [Export(typeof(IFileStreamManager))]
    public class FileStreamManager : IFileStreamManager
    {
        public Stream OpenFileReadStream(string path) => File.OpenRead(path);

        /// <summary>
        /// The file is created or truncated.
        /// </summary>
        public Stream OpenFileWriteStream(string path) => File.Create(path);

        public StreamReader OpenFileStreamReader(string path) => new StreamReader(path);

        public StreamWriter OpenFileStreamWriter(string path) => new StreamWriter(path, false);
    }
}
