/*
 * Opens files by path as raw read or write streams, or as text readers and writers.
 */
using System.IO;

namespace DotVVM.Integration.VisualStudio.IO
{
    public interface IFileStreamManager
    {
        Stream OpenFileReadStream(string path);

        Stream OpenFileWriteStream(string path);

        StreamReader OpenFileStreamReader(string path);

        StreamWriter OpenFileStreamWriter(string path);
    }
}
