/*
 * Persists preference objects as JSON files named from a key. The file sits in the current
 * solution's directory or at the current project's full path, depending on the storage type.
 * Reading and saving both resolve the path first through the project system service, then use the
 * replaceable FileManager for file access and Json.NET for conversion. Reads turn unparsable
 * content into null, while saves wrap any serialization or write failure in
 * PreferenceSavingFailedException.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem.Exceptions;
using Newtonsoft.Json;
using IO = System.IO;

namespace DotVVM.Integration.VisualStudio.ProjectSystem.SolutionStorage
{
    [Export(typeof(IPreferencesStorage))]
    public class PreferencesStorage : IPreferencesStorage
    {
        private readonly IProjectSystemService projectSystemService;

        /// <summary>
        /// Settable, so another IConfigurationFileManager can replace the default file access.
        /// </summary>
        public IConfigurationFileManager FileManager { get; set; } = new FileManager();

        [ImportingConstructor]
        public PreferencesStorage(IProjectSystemService projectSystemService)
        {
            this.projectSystemService = projectSystemService;
        }

        public async Task<T> GetPreferencesOrDefaultAsync<T>(PreferencesStorageType storageType, string key) where T : class, new()
        {
            string storagePath = await GetStoragePathAsync(storageType, key);
            // The read sits outside the try, so file access errors reach the caller instead of
            // becoming null.
            string value = FileManager.ReadAllText(storagePath);

            try
            {
                return JsonConvert.DeserializeObject<T>(value);
            }
            catch
            {
                // T is constrained to a class, so default(T) is null; callers get null when
                // Json.NET cannot parse the content.
                return default(T);
            }
        }
        public async Task SavePreferencesAsync<T>(PreferencesStorageType storageType, string key, T objectToStore) where T : class, new()
        {
            // Path resolution happens before the try, so an unsupported storage type surfaces as
            // NotSupportedException rather than as a saving failure.
            string storagePath = await GetStoragePathAsync(storageType, key);

            try
            {
                string valueToStore = JsonConvert.SerializeObject(objectToStore);
                FileManager.WriteAllText(storagePath, valueToStore);
            }
            catch (Exception ex)
            {
                throw new PreferenceSavingFailedException(storageType, storagePath, "Could not save preferences.", ex);
            }
        }

        private async Task<string> GetStoragePathAsync(PreferencesStorageType storageType, string key)
        {
            // For key "layout" the file name is dotvvm-preferences-layout.json.
            string fileName = $"dotvvm-preferences-{key}.json";
            return IO.Path.Combine(await GetStorageDirectoryAsync(storageType), fileName);
        }

        private async Task<string> GetStorageDirectoryAsync(PreferencesStorageType storageType)
        {
            switch (storageType)
            {
                case PreferencesStorageType.Solution:
                    return await projectSystemService.GetCurrentSolutionDirectoryAsync();
                case PreferencesStorageType.Project:
                    var project = await projectSystemService.GetCurrentProjectAsync();
                    return project.FullPath;
            }

            // Any storage type other than Solution or Project ends here.
            throw new NotSupportedException($"Storage type {storageType} is not supported by storage.");
        }
    }
}
