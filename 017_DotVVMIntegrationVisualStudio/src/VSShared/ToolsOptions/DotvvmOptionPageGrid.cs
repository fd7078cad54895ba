/*
 * A property-grid options page exposing four free-text string settings under the Proxy,
 * Compliation and Tagger categories. DialogPage shows its public properties in a grid, and the
 * attributes set each property's category, label and description.
 */
using Microsoft.VisualStudio.Shell;
using System.ComponentModel;

namespace DotVVM.Integration.VisualStudio.VSShared.ToolsOptions
{
    internal class DotvvmOptionPageGrid : DialogPage
    {
        [Category("Proxy")]
        [DisplayName("Proxy setting")]
        [Description("Setting of the proxy")]
        public string ProxySetting { get; set; }


        [Category("Proxy")]
        [DisplayName("Other proxy setting")]
        [Description("Setting of the proxy")]
        public string OtherProxySetting { get; set; }

        [Category("Compliation")]
        [DisplayName("Compilation setting")]
        [Description("Setting of the proxy")]
        public string CompilationSetting { get; set; }

        [Category("Tagger")]
        [DisplayName("Tagger setting")]
        [Description("Setting of the proxy")]
        public string TaggerSetting { get; set; }
    }
}
