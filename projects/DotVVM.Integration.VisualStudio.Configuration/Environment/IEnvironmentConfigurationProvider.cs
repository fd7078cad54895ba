/*
 * Declares a single way to obtain the current environment configuration.
 */
namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{
    public interface IEnvironmentConfigurationProvider
    {
        IEnvironmentConfiguration GetConfiguration();
    }
}
