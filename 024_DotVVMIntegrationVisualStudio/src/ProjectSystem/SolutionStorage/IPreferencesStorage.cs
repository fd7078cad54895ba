using System.Linq;

namespace DotVVM.Integration.VisualStudio.ProjectSystem.SolutionStorage
{
    /// <summary>
    /// Representation of the storage where preferences will be stored.
    /// </summary>
    public enum PreferencesStorageType
    {
        /// <summary>
        /// Preferences will be stored inside the solution.
        /// </summary>
        Solution,
        /// <summary>
        /// Preferences will be stored inside the project.
        /// </summary>
        Project
    }

    /// <summary>
    /// Provides a fluent access to the preferences stored inside the solution.
    /// </summary>
    public interface IPreferencesStorage
    {
        /// <summary>
        /// Gets a preferences or default value from the solution.
        /// If a default value was not returned from the repository then a new instance will be created.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="storageType">Defines where a preference are stored.</param>
        /// <param name="key"></param>
        /// <returns></returns>
        T GetPreferencesOrDefault<T>(PreferencesStorageType storageType, string key) where T : class, new();

        /// <summary>
        /// Saves a preferences to the solution.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="storageType">Defines where a preference are stored.</param>
        /// <param name="key"></param>
        /// <param name="objectToStore"></param>
        void SavePreferences<T>(PreferencesStorageType storageType, string key, T objectToStore) where T : class, new();
    }
}
