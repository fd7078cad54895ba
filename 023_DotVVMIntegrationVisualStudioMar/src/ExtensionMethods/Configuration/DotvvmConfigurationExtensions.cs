/*
 * Returns the tag prefix registered for the whole DotVVM.Framework.Controls namespace of the
 * DotVVM.Framework assembly, with no single tag name, or null when no such registration exists.
 */
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Configuration
{
    public static class DotvvmConfigurationExtensions
    {
        public static string GetDotPrefix(this Framework.Configuration.DotvvmConfiguration config) =>
            config.Markup.Controls.FirstOrDefault(c => c.Assembly == "DotVVM.Framework" && c.Namespace == "DotVVM.Framework.Controls" && c.TagName == null)?.TagPrefix;
    }
}
