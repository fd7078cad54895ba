/*
 * Runs the compiler for a project and returns the Configuration object from its JSON output, after
 * raising CompilationFinished with the whole output deserialized. A successful project build
 * raises ConfigurationChanged with the project name about one second later. CanHandleProject uses
 * files in the build output folder to tell whether the project uses DotVVM.Framework. The two
 * report flags are read from the persistent environment settings on every access.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export(typeof(DotvvmCompilerManager))]
    public class DotvvmCompilerManager
    {
        private readonly IEnvironmentConfigurationProvider environmentConfigurationProvider;
        private readonly ICompilationRunnerProvider compilationRunnerProvider;
        private readonly IThreadingService threadingService;
        private readonly ICompilerLogger logger;
        public event Action<string> ConfigurationChanged;
        public event Action<ProjectInfo, CompilationOutput> CompilationFinished;

        /// <summary>
        /// Read anew on each access, so a changed setting takes effect without recreating the
        /// manager.
        /// </summary>
        public bool ReportCompilerFailures =>
            environmentConfigurationProvider.GetConfiguration().GetPersistent().ReportCompilerFailures;

        public bool ReportCompilerFailuresToOutputWindow =>
            environmentConfigurationProvider.GetConfiguration().GetPersistent()
                .ReportCompilerFailuresToOutputWindow;

        [ImportingConstructor]
        public DotvvmCompilerManager(IProjectSystemEventsService projectSystemEventsService, IEnvironmentConfigurationProvider environmentConfigurationProvider, ICompilationRunnerProvider compilationRunnerProvider, IThreadingService threadingService, ICompilerLogger logger)
        {
            this.environmentConfigurationProvider = environmentConfigurationProvider;
            projectSystemEventsService.BuildProjectConfigDone += ProjectSystemEventsService_BuildProjectConfigDone;
            this.compilationRunnerProvider = compilationRunnerProvider;
            this.threadingService = threadingService;
            this.logger = logger;
        }

        public async Task<JObject> GetConfigurationAsync(ProjectInfo project)
        {
            var sw = System.Environment.TickCount;
            // A result that is not a string, including null, gives a null result; malformed JSON
            // makes JObject.Parse throw out of this method.
            var result = (await compilationRunnerProvider.CreateCompilationRunner(project).RunAsync()) is string str ? JObject.Parse(str) : null;
            if (result is object)
            {
                await InvokeCompilationFinishedAsync(project, result);
            }
            // Null when compilation gave nothing or the output has no Configuration object, which
            // the log line reports as an error.
            var config = result?["Configuration"] as JObject;
            if (ReportCompilerFailuresToOutputWindow)
            {
                // Elapsed time is the TickCount difference in milliseconds; for example, 5000 at
                // the start and 5350 now logs 350 ms.
                logger.LogInfo($"DotVVM Compiler finished in {System.Environment.TickCount - sw} ms{(config == null ? " with error!" : ".")}");
            }
            return config;
        }

        private async Task InvokeCompilationFinishedAsync(ProjectInfo project, JObject result)
        {
            // TypeNameHandling.None stops any type names in the output from choosing which classes
            // get created.
            var serializer = new JsonSerializer() { TypeNameHandling = TypeNameHandling.None };
            var compilationOutput = result.ToObject<CompilationOutput>(serializer);
            if (compilationOutput != null)
            {
                // Subscriber exceptions are logged rather than rethrown, so the caller still gets
                // the configuration.
                try
                {
                    CompilationFinished?.Invoke(project, compilationOutput);
                }
                catch (Exception e)
                {
                    await e.LogAsync("Compilation");
                }
            }
        }

        public bool CanHandleProject(ProjectInfo project)
        {
            if (project.OutputAssembly is null)
                return false;
            var dir = Path.GetDirectoryName(project.OutputAssembly);
            // Either the DLL sits next to the output assembly, or the deps file named after the
            // project mentions it. For example, bin/Web.dll with project Web checks
            // bin/DotVVM.Framework.dll first, then the text of bin/Web.deps.json.
            return File.Exists(Path.Combine(dir, "DotVVM.Framework.dll")) ||
                (File.Exists(Path.Combine(dir, project.Name + ".deps.json")) && File.ReadAllText(Path.Combine(dir, project.Name + ".deps.json")).Contains("DotVVM.Framework.dll"));
        }

        private void ProjectSystemEventsService_BuildProjectConfigDone(object sender, BuildProjectConfigDoneEventArgs e)
        {
            if (e.Success)
            {
                threadingService.RunNonBlocking(async () =>
                {
                    // The handler returns at once, and the event fires from the non-blocking task
                    // after this delay; failed builds raise nothing.
                    await Task.Delay(1000);
                    RefreshCompiler(e.ProjectName);
                });
            }
        }

        private void RefreshCompiler(string projectName)
        {
            ConfigurationChanged?.Invoke(projectName);
        }
    }
}
