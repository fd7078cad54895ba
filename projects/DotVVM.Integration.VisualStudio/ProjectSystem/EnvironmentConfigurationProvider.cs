/*
 * Exposes EnvironmentConfiguration.Instance through IEnvironmentConfigurationProvider as a MEF
 * export, returning whatever that property holds at call time.
 */
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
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
