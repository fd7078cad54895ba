/*
 * Exposes the EnvironmentConfiguration singleton through MEF, so parts can import
 * IEnvironmentConfigurationProvider instead of using the static instance directly.
 */
using System.Composition;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export(typeof(IEnvironmentConfigurationProvider))]
    public class EnvironmentConfigurationProvider : IEnvironmentConfigurationProvider
    {
        public IEnvironmentConfiguration GetConfiguration()
        {
            return EnvironmentConfiguration.Instance;
        }
    }
}
