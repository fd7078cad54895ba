using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IEnvironmentConfigurationProvider))]
    public class EnvironmentConfigurationProvider : IEnvironmentConfigurationProvider
    {
        /// <summary>
        /// Always returns the same shared configuration instance.
        /// </summary>
        public IEnvironmentConfiguration GetConfiguration()
        {
            return DotVVM.Integration.VisualStudio.Configuration.Environment.EnvironmentConfiguration.Instance;
        }
    }
}
