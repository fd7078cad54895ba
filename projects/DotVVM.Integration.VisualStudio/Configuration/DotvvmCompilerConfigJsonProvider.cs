/*
 * Supplies each project's DotVVM configuration as JSON by running the DotVVM compiler in the
 * background and caching its output under the project's unique name. GetConfiguration returns the
 * cached object or starts a run and returns null straight away. When the run finishes, the result
 * is stored and Changed fires so listeners can ask again. A rebuild reported by the compiler
 * manager drops the project's entry, fires Changed, and starts a fresh run.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.InfoBarService;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.VSShared.ToolsOptions;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Utilities;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export(typeof(IConfigurationJsonProvider))]
    [Name("DotvvmCompilerConfigJsonProvider")]
    public class DotvvmCompilerConfigJsonProvider : IConfigurationJsonProvider
    {
        private readonly IProjectSystemService projectSystemService;
        private readonly BackgroundJobNotificationService notifier;
        private readonly ErrorReportingService errorReportingService;
        private readonly ICompilerLogger logger;

        private DotvvmCompilerManager compilerManager;

        /// <summary>
        /// Keys compare ordinally, so unique names that differ only in case are separate entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, JObject> results = new ConcurrentDictionary<string, JObject>(StringComparer.Ordinal);

        [ImportingConstructor]
        public DotvvmCompilerConfigJsonProvider(DotvvmCompilerManager compilerManager, BackgroundJobNotificationService notifier,
            IProjectSystemService projectSystemService, ICompilerLogger logger, ErrorReportingService errorReportingService)
        {
            this.compilerManager = compilerManager;
            this.compilerManager.ConfigurationChanged += CompilerManager_ConfigurationChangedAsync;
            this.notifier = notifier;
            this.projectSystemService = projectSystemService;
            this.logger = logger;
            this.errorReportingService = errorReportingService;
        }

        private async void CompilerManager_ConfigurationChangedAsync(string projectName)
        {
            try
            {
                // Dropping the entry first makes the GetConfiguration call below miss the cache
                // and start a new run instead of returning the old JSON.
                this.results.TryRemove(projectName, out _);
                this.logger.LogInfo($"Project rebuild detected, running DotVVM compiler...");
                // Listeners hear of the change while this project has no cached result yet.
                Changed?.Invoke(projectName);
                var project = await projectSystemService.GetProjectInfoByUniqueNameAsync(projectName);
                // A name that no longer resolves to a project leaves the cache empty and starts no
                // run.
                if (project.IsEmpty())
                    return;
                this.GetConfiguration(project);
            }
            catch (Exception e)
            {
                e.Log();
            }
        }

        public event Action<string> Changed;

        public JObject GetConfiguration(ProjectInfo project)
        {
            // Each project's result is cached until its next rebuild resets it.
            if (results.TryGetValue(project.UniqueName, out var result))
                return result;
            // No compiler run while the compiler is turned off in the options.
            if (!compilerManager.CanHandleProject(project) || !ThreadHelper.JoinableTaskFactory.Run(DotvvmCompilerOptionsPage.GetStoredOptionsAsync).Enabled)
                return null;
            var task = compilerManager.GetConfigurationAsync(project);
            // The caller gets null now and the JSON arrives later through the cache and Changed,
            // so callers must accept null and call again when Changed names their project.
            notifier.CreateNotification(task, "DotVVM Compiler", $"DotVVM compiler is reading the configuration of {project.Name}...");
            NotifyTaskComplete(task, project.UniqueName);
            return null;
        }

        /// <summary>
        /// Nothing awaits this method, so failures are logged here. The project's result is cached
        /// only after the await, and only then does Changed fire.
        /// </summary>
        private async void NotifyTaskComplete(Task<JObject> task, string projectName)
        {
            try
            {
                // Removing before the await means GetConfiguration finds no cached value for this
                // project while the run is pending.
                this.results.TryRemove(projectName, out _);
                this.results[projectName] = await task;
                Changed?.Invoke(projectName);
            }
            catch (Exception ex)
            {
                // A failed run is reported under the DotvvmCompilerException category with the
                // exception's type name and message, then logged; the project keeps no cache entry
                // and Changed is not raised.
                errorReportingService.ReportError(ErrorReportingService.DotvvmCompilerException, ex.GetType().FullName, ex.Message);
                logger.LogException(ex);
            }
        }
    }
}
