/*
 * Loads and saves typed preferences by key at solution or project scope. The class and new()
 * constraints require reference types that can be built with a parameterless constructor, such as
 * a default instance.
 */
using System;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.ProjectSystem.SolutionStorage
{
    public enum PreferencesStorageType
    {
        Solution,
        Project
    }

    [Obsolete("I have no idea what this does.")]
    public interface IPreferencesStorage
    {
        Task<T> GetPreferencesOrDefaultAsync<T>(PreferencesStorageType storageType, string key)
            where T : class, new();

        Task SavePreferencesAsync<T>(PreferencesStorageType storageType, string key, T objectToStore)
                where T : class, new();
    }
}
