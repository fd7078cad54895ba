/*
 * Gives, for a ProjectInfo, its DotVVM configuration and its raw control property and property
 * group descriptors, each as a task, and raises an event with a string argument when a project's
 * configuration changes.
 */
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.Common.Configuration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration
{
    /// <summary>
    /// Async because producing a DotvvmConfiguration can require loading the project's own
    /// configuration.
    /// </summary>
    public interface IDotvvmConfigurationProvider
    {
        event Action<string> ProjectConfigChanged;
        Task<DotvvmConfiguration> GetConfigurationAsync(ProjectInfo project);
        /// <summary>
        /// Both descriptor methods return a fresh dictionary that maps a string key to a list of
        /// raw descriptors.
        /// </summary>
        Task<Dictionary<string, List<RawDotvvmPropertyDescriptor>>> GetControlPropertiesAsync(ProjectInfo project);
        Task<Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>>> GetControlPropertyGroupsAsync(ProjectInfo project);
    }

}
