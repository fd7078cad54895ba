/*
 * Reads and writes whole files as UTF-8 text asynchronously, and disposes the stream once the
 * operation completes.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Common.Helpers
{
    /// <summary>
    /// Asynchronous whole-file text access (UTF-8), as the diagnostics temporary storage uses it.
    /// </summary>
    public static class FileHelper
    {
        public static async Task WriteAllTextAsync(string filePath, string text)
        {
            // Passing false for append truncates an existing file, so the text replaces its
            // content. Encoding.UTF8 writes a byte-order mark first.
            using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                await writer.WriteAsync(text);
            }
        }

        public static async Task<string> ReadAllTextAsync(string filePath)
        {
            // With this constructor the reader still detects a byte-order mark, so a file with a
            // UTF-16 mark is read correctly.
            using (var reader = new StreamReader(filePath, Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }
    }
}
