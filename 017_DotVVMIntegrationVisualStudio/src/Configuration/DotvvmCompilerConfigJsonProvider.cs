using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.InfoBarService;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Utilities;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    /// <summary> Concrete implementation of <see cref="IConfigurationJsonProvider"/>, uses the DotVVM compiler
    ///  to actually build and run the configuration. </summary>
    [Export(typeof(IConfigurationJsonProvider))]
    [Name("DotvvmCompilerConfigJsonProvider")]
    public class DotvvmCompilerConfigJsonProvider : IConfigurationJsonProvider
    {
        /// <summary> The DotVVM compiler manager </summary>
        DotvvmCompilerManager compilerManager;
        private readonly IProjectSystemService projectSystemService;
        private readonly BackgroundJobNotificationService notifier;
        private readonly ICompilerLogger logger;

        private JObject asyncResult;
        private bool asyncDone;
        private string asyncProjectName;

        /// <summary>
        /// Initializes a new instance of the <see cref="DotvvmCompilerConfigJsonProvider"/> class.
        /// </summary>
        /// <param name="compilerManager">The compiler manager.</param>
        [ImportingConstructor]
        public DotvvmCompilerConfigJsonProvider(DotvvmCompilerManager compilerManager, 
            BackgroundJobNotificationService notifier,
            IProjectSystemService projectSystemService,
            ICompilerLogger logger)
        {
            this.compilerManager = compilerManager;
            compilerManager.ConfigurationChanged += CompilerManager_ConfigurationChangedAsync;
            this.notifier = notifier;
            this.projectSystemService = projectSystemService;
            this.logger = logger;
        }

        /// <summary>
        /// Fires after compilerManager calls Changed.
        /// Gets task of getting of ProjectInfo of currently rebuilded project.
        /// On the background thread creates element of Changed event argument in GetConfiguration method verifying of exception handling.
        /// </summary>
        /// <param name="projectName">Project which you are rebuilding at the time.</param>
        private async void CompilerManager_ConfigurationChangedAsync(string projectName)
        {
            try
            {
                // Clearing the result first makes the next GetConfiguration start a fresh compiler
                // run instead of returning the previous project's JSON.
                this.asyncResult = null;
                this.asyncDone = false;

                logger.LogInfo("Project rebuild detected, running DotVVM compiler...");
                // Raising Changed before the run invalidates caches, so callers stop using the old
                // configuration while the compiler works.
                Changed?.Invoke(projectName);

                GetConfiguration(await projectSystemService.GetProjectInfoByUniqueNameAsync(projectName));
            }
            catch (Exception ex)
            {
                ex.Log();
            }
        }

        /// <summary> This event is fired after change is made </summary>
        public event Action<string> Changed;

        /// <summary> Gets configuration JSON </summary>
        /// <returns> JSON </returns>
        public JObject GetConfiguration(ProjectInfo project)
        {
            // After a run completes, the stored result is returned to every caller asking about
            // the same project, until the next rebuild clears it.
            if (asyncDone && asyncProjectName == project?.UniqueName) return asyncResult;

            if (!compilerManager.CanHandleProject(project)) return null;
            var task = compilerManager.GetConfigurationAsync(project);
            NotifyTaskComplete(task, project.UniqueName);
            // The first call always returns null; the JSON arrives later through
            // NotifyTaskComplete, which raises Changed so callers ask again.
            return null;
        }

        /// <summary>
        /// async void, so failures of the compiler task are caught and logged here rather than
        /// surfacing to the caller.
        /// </summary>
        private async void NotifyTaskComplete(Task<JObject> task, string projectName)
        {
            try
            {
                asyncDone = false;
                asyncResult = await task;
                asyncProjectName = projectName;
                // The done flag is set only after the result is stored, so GetConfiguration never
                // returns a half-set state as finished.
                asyncDone = true;
                Changed?.Invoke(projectName);
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
        }
    }
}
