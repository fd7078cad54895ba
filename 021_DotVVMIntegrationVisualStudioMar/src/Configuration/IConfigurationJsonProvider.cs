/*
 * Returns a project's configuration as a Json.NET JObject and raises Changed with a single string
 * argument.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Newtonsoft.Json.Linq;
using System;
using System.Composition;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration
{
    public interface IConfigurationJsonProvider
    {
        event Action<string> Changed;
        JObject GetConfiguration(ProjectInfo project);
    }
}
