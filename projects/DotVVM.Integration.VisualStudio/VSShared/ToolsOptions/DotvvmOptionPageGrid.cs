/*
 * Provides a property-grid options page. Its four string settings, all plain auto-properties, are
 * grouped by Category and labelled by DisplayName and Description in the grid.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Shell;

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
