/*
 * Configures the sample application: the empty URL routes to the Default view, and two markup
 * controls are registered under the cc tag prefix with their .dotcontrol sources.
 */
using DotVVM.Framework.Configuration;

namespace SampleWebApp
{
    public class DotvvmStartup : IDotvvmStartup
    {
        public void Configure(DotvvmConfiguration config, string applicationPath)
        {
            config.RouteTable.Add("Default", "", "Views/Default.dothtml");
            config.Markup.Controls.Add(new DotvvmControlConfiguration { TagPrefix = "cc", TagName = "TaskCounter", Src = "Controls/TaskCounter.dotcontrol" });
            config.Markup.Controls.Add(new DotvvmControlConfiguration { TagPrefix = "cc", TagName = "Badge", Src = "Controls/Badge.dotcontrol" });
        }
    }
}
