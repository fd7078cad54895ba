/*
 * Gives access to the persistent configuration, the API configuration and the environment paths,
 * saves the persistent configuration, and marks the instance as a test instance for an email.
 */
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    public interface IEnvironmentConfiguration
    {
        DotvvmPersistentEnvironmentConfiguration GetPersistent();

        ApiConfigurationProvider GetApiConfig();

        DotvvmExtensionEnvironmentPaths GetPaths();

        void SavePersistentConfiguration();

        void SetTestInstance(string email);
    }
}
