/*
 * A thin wrapper over System.IO that the configuration code uses to check, read, copy and write
 * files. Each operation that creates a file first ensures the destination folder exists, so
 * callers can write into profile folders that have never been created.
 */
using System.IO;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    public class FileManager : IConfigurationFileManager
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public void DeleteIfExists(string path)
        {
            if (Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// With replace set to false, File.Copy throws if the destination exists. In the
        /// local-to-roaming migration loop, that exception stops the remaining copies.
        /// </summary>
        public void Copy(string source, string destination, bool replace)
        {
            EnsureDirectoryExists(destination);
            File.Copy(source, destination, replace);
        }

        public void WriteAllText(string destination, string text)
        {
            EnsureDirectoryExists(destination);
            File.WriteAllText(destination, text);
        }

        public void WriteAllBytes(string filePath, byte[] protectedData)
        {
            EnsureDirectoryExists(filePath);
            File.WriteAllBytes(filePath, protectedData);
        }

        private void EnsureDirectoryExists(string destination)
        {
            var folder = Path.GetDirectoryName(destination);
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }

        public string ReadAllText(string source)
        {
            return File.ReadAllText(source);
        }
    }
}
