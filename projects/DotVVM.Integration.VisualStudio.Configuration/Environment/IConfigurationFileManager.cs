/*
 * Abstracts the file operations that configuration code needs, so the migration executor and
 * migrations read and write files through one injectable object.
 */
namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{
    public interface IConfigurationFileManager
    {
        bool Exists(string pathsTempConfigurationPath);
        void Copy(string source, string destination, bool replace);
        void WriteAllText(string destination, string text);
        string ReadAllText(string source);
    }
}
