/*
 * Declares a disposable store that saves and loads string data asynchronously by file path, with
 * single or bulk deletion.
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
