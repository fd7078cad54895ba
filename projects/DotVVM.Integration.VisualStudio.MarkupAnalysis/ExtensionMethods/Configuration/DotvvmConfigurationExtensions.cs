/*
 * Looks up the tag prefix under which the DotVVM framework's built-in controls are registered in
 * the markup configuration.
 */
using System.Linq;
using DotVVM.Framework.Configuration;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Configuration
{
    public static class DotvvmConfigurationExtensions
    {
        public static string GetDotPrefix(this DotvvmConfiguration config)
        {
            // Matches only a namespace-wide registration, one with no TagName, from the framework
            // assembly and namespace. It returns null when none exists.
            return config.Markup.Controls.FirstOrDefault(c => c.Assembly == "DotVVM.Framework" && c.Namespace == "DotVVM.Framework.Controls" && c.TagName == null)?.TagPrefix;
        }
    }
}
