/*
 * Stores preference objects as JSON files, one per key, in either the current solution's directory
 * or the current project's directory. The directory is resolved on every call through the project
 * system service, so the same key can point at a different file after the solution or project
 * changes. Reads turn unparsable content into null, and writes wrap any failure in
 * PreferenceSavingFailedException.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DotVVM.Integration.VisualStudio.ProjectSystem.Exceptions;

namespace DotVVM.Integration.VisualStudio.ProjectSystem.SolutionStorage
{
    [Export(typeof(IPreferencesStorage))]
    public class PreferencesStorage : IPreferencesStorage
    {
        private readonly MarkupAnalysis.Environment.IProjectSystemService projectSystemService;

        /// <summary>
        /// The file manager is settable so that file access can be replaced; every read and write
        /// goes through it.
        /// </summary>
        public Configuration.Environment.IConfigurationFileManager FileManager { get; set; } = new Configuration.FileManager();

        [ImportingConstructor]
        public PreferencesStorage(MarkupAnalysis.Environment.IProjectSystemService projectSystemService)
        {
            this.projectSystemService = projectSystemService;
        }

        #region IPreferencesStorage
        /// <summary>
        /// Content that fails to deserialize gives null. Despite the new() constraint, no default
        /// instance is created. Only deserialization is inside the try, so errors from resolving
        /// the path or reading the file reach the caller.
        /// </summary>
        public async Task<T> GetPreferencesOrDefaultAsync<T>(PreferencesStorageType storageType, string key) where T : class, new()
        {
            var path = await GetStoragePathAsync(storageType, key);
            var json = FileManager.ReadAllText(path);
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            } 
            catch
            {
                // Broken/Non-existing preferences file
                return null;
            }
        }

        public async Task SavePreferencesAsync<T>(PreferencesStorageType storageType, string key, T objectToStore) where T : class, new()
        {
            string filePath = await GetStoragePathAsync(storageType, key);
            try
            {
                var json = JsonConvert.SerializeObject(objectToStore);
                FileManager.WriteAllText(filePath, json);
            }
            catch (Exception e)
            {
                // The inner exception is kept, and the resolved path is attached, so callers can
                // tell the user which file could not be written.
                throw new PreferenceSavingFailedException(storageType, filePath, "Could not save preferences.", e);
            }
        }
        #endregion

        private async Task<string> GetStoragePathAsync(PreferencesStorageType storageType, string key)
        {
            // For key "layout", the file name is dotvvm-preferences-layout.json.
            string fileName = $"dotvvm-preferences-{key}.json";

            return Path.Combine(await GetStorageDirectoryAsync(storageType), fileName);
        }

        private async Task<string> GetStorageDirectoryAsync(PreferencesStorageType storageType)
        {
            // Solution storage uses the solution directory, and Project storage uses the current
            // project's ProjectDirectory. Any other enum value falls through to the
            // NotSupportedException below.
            switch (storageType)
            {
                case PreferencesStorageType.Solution:
                    return await projectSystemService.GetCurrentSolutionDirectory();
                case PreferencesStorageType.Project:
                    return (await projectSystemService.GetCurrentProject()).ProjectDirectory;
            }

            throw new NotSupportedException($"Storage type {storageType} is not supported by storage.");
        }
    }
}
