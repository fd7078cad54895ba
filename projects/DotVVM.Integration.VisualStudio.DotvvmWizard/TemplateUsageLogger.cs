/*
 * Reports use of a project template by posting to a usage URL built from the API configuration.
 * The post runs on a thread-pool task so the caller returns at once; its result is never observed
 * and every exception is discarded.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.API;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

#pragma warning disable VSTHRD110 // Observe result of async calls (intentional fire-and-forget telemetry/logging)

namespace DotVVM.Integration.VisualStudio.DotvvmWizard
{
    public class TemplateUsageLogger
    {
        public static void LogProjectTemplateUsage(string template)
        {
            try
            {
                Task.Run(() =>
                    {
                        // The work runs on the pool thread, so only this inner catch sees failures
                        // from the config lookup or the post; the outer catch covers only starting
                        // the task.
                        try
                        {
                            var environmentConfiguration = EnvironmentConfiguration.Instance.GetApiConfig();
                            var usageUrl = environmentConfiguration.GetLogProjectTemplateUsageUrl(template, "4.0.603.0");
                            // Blocking here ties up the pool thread, not the caller.
                            new JsonRestApiFacade().PerformPostRequestAsync(usageUrl, null).GetAwaiter().GetResult();
                        }
                        catch // we don't care about logging exceptions
                        {
                        }
                    }
                    );
            }
            catch // we don't care about logging exceptions
            {
            }
        }
    }
}
