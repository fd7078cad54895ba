/*
 * Returns a DotvvmConfiguration for a given project and exposes ProjectConfigChanged, an event
 * that passes one string to its handlers.
 */
using System;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration
{
    public interface IDotvvmConfigurationProvider
    {
        event Action<string> ProjectConfigChanged;
	    DotvvmConfiguration GetConfiguration(ProjectInfo project);
    }
}
