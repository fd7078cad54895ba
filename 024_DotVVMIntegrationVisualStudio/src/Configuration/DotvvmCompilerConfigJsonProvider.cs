/*
 * Supplies a project's DotVVM configuration JSON without blocking. The first GetConfiguration call
 * for a project starts the compiler through DotvvmCompilerManager and returns null. When that task
 * finishes, its result is cached and Changed is raised so callers can ask again. Only one result
 * is cached, tagged with the project's unique name, so asking for another project starts a new
 * compiler run. When the manager reports a configuration change, the cache is cleared and Changed
 * is forwarded.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.NotificationService;
using Microsoft.VisualStudio.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export(typeof(IConfigurationJsonProvider))]
    [Name("DotvvmCompilerConfigJsonProvider")]
    public class DotvvmCompilerConfigJsonProvider : IConfigurationJsonProvider
    {
        private DotvvmCompilerManager compilerManager;
        private readonly BackgroundJobNotificationService notifier;
        private JObject asyncResult;
        private bool asyncDone;
        private string asyncProjectName;

        [ImportingConstructor]
        public DotvvmCompilerConfigJsonProvider(DotvvmCompilerManager compilerManager, BackgroundJobNotificationService notifier)
        {
            this.compilerManager = compilerManager;
            compilerManager.ConfigurationChanged += CompilerManager_ConfigurationChanged;
            this.notifier = notifier;
        }

        private void CompilerManager_ConfigurationChanged(string projectName)
        {
            // Dropping the cached result forces the next GetConfiguration call to run the compiler
            // again.
            asyncResult = null;
            asyncDone = false;
            Changed?.Invoke(projectName);
        }

        public event Action<string> Changed;

        public JObject GetConfiguration(ProjectInfo project)
        {
            // A null result from a failed run is cached too, so the same project keeps getting
            // null here until ConfigurationChanged clears the cache.
            if (asyncDone && asyncProjectName == project.UniqueName)
            {
                return asyncResult;
            }

            // Projects without DotVVM.Framework in their output get null and start no compiler
            // run.
            if (!this.compilerManager.CanHandleProject(project))
                return null;

            var task = compilerManager.GetConfiguration(project);
            // Not awaited: the result arrives later through the Changed event, and this call
            // always returns null.
            NotifyTaskComplete(task, project.UniqueName);
            return null;
        }

        /// <summary>
        /// The caller does not wait for this. Changed is raised once the compiler task completes. A
        /// single result is cached, for the project that requested it.
        /// </summary>
        private async void NotifyTaskComplete(Task<JObject> task, string projectName)
        {
            // Cleared before awaiting so a pending run for the same project never serves the
            // previous result.
            this.asyncDone = false;
            asyncResult = await task;
            asyncProjectName = projectName;
            asyncDone = true;
            this.Changed?.Invoke(projectName);
        }
    }
}
