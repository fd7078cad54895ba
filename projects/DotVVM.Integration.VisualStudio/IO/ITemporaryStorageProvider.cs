/*
 * Creates a temporary folder or file, each call returning a string.
 */
namespace DotVVM.Integration.VisualStudio.IO
{
    public interface ITemporaryStorageProvider
    {
        string CreateTemporaryFolder();

        string CreateTemporaryFile();
    }
}
