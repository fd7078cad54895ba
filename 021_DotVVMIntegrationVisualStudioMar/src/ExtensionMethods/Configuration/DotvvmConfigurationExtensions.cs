/*
 * Returns the tag prefix of the first registered control entry for DotVVM.Framework and
 * DotVVM.Framework.Controls whose TagName is null, or null when there is none.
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
