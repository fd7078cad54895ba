/*
 * Async save, load and delete of text by file path, with DeleteAll and Dispose for cleanup.
 */
using System;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Storage
{
    public interface ITemporaryStorage : IDisposable
    {
        Task SaveAsync(string filePath, string data);

        Task<string> LoadAsync(string filePath);

        void Delete(string filePath);

        void DeleteAll();
    }
}
