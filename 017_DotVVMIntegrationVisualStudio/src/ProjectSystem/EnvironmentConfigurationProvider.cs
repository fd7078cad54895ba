/*
 * Returns the shared static EnvironmentConfiguration instance through the exported provider
 * interface, so every caller receives the same object.
 */
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using System;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [System.ComponentModel.Composition.Export(typeof(IEnvironmentConfigurationProvider))]
    public class EnvironmentConfigurationProvider : IEnvironmentConfigurationProvider
    {
        public IEnvironmentConfiguration GetConfiguration()
        {
            return DotVVM.Integration.VisualStudio.Configuration.Environment.EnvironmentConfiguration.Instance;
        }
    }
}
