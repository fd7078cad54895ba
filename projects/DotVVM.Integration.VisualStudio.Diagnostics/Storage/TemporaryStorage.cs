/*
 * Writes text files through FileHelper, records each path saved, and deletes those files on
 * Dispose; as a shared MEF part, one instance and one path list serve every importer.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.Storage
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Threading.Tasks;
    using DotVVM.Integration.VisualStudio.Common.Helpers;

    [Export(typeof(ITemporaryStorage))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal class TemporaryStorage : ITemporaryStorage, IDisposable
    {
        private readonly List<string> storedFilesPaths = new List<string>();

        public void Dispose()
        {
            if (storedFilesPaths != null)
            {
                DeleteAll();
            }
        }

        public async Task SaveAsync(string filePath, string data)
        {
            await FileHelper.WriteAllTextAsync(filePath, data);
            // The path is recorded only after the write completes, so a failed write leaves
            // nothing to delete later; saving the same path twice records it twice.
            storedFilesPaths.Add(filePath);
        }

        public async Task<string> LoadAsync(string filePath)
        {
            return await FileHelper.ReadAllTextAsync(filePath);
        }

        public void Delete(string filePath)
        {
            File.Delete(filePath);
            storedFilesPaths.Remove(filePath);
        }

        public void DeleteAll()
        {
            // The list is not cleared, so a second DeleteAll retries every recorded path;
            // File.Delete does not throw for a file that is already gone.
            foreach (var filePath in storedFilesPaths)
            {
                File.Delete(filePath);
            }
        }
    }
}
