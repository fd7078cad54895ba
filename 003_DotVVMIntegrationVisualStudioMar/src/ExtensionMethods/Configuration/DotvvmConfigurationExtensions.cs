/*
 * Returns the tag prefix registered for the DotVVM.Framework.Controls namespace of
 * DotVVM.Framework as a whole (an entry with no TagName). If no such entry exists, the result is
 * null.
 */
using System.Linq;
using DotVVM.Framework.Configuration;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Configuration
{
    public static class DotvvmConfigurationExtensions
    {
        public static string GetDotPrefix(this DotvvmConfiguration config)
        {
            return config.Markup.Controls.FirstOrDefault(c => c.Assembly == "DotVVM.Framework" && c.Namespace == "DotVVM.Framework.Controls" && c.TagName == null)?.TagPrefix;
        }
    }
}
