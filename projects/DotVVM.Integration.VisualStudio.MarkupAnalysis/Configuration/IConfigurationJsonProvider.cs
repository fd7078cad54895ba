/*
 * Supplies a project's configuration as a Json.NET JObject and exposes a Changed event that
 * carries a string.
 */
using System;
using Newtonsoft.Json.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration
{
    public interface IConfigurationJsonProvider
    {
        event Action<string> Changed;
        JObject GetConfiguration(ProjectInfo project);
    }
}
