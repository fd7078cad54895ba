// The build job: the DTE's solution build (DteSolution.cs) compiles the project into its output folder (bin/) and its
// build events report the project's build as done, which the package listens to (it then runs the view compiler). The
// job prints the Error List's entries and the info bars, and can then complete at a point of the open file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.InfoBarService;
using DotVVM.Integration.VisualStudio.VSShared.ToolsOptions;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        private static readonly TimeSpan CompilerWait = TimeSpan.FromSeconds(60);

        public async Task<IList<string>> BuildAsync(WebProject project, OpenDocument document, int? line = null, int? column = null)
        {
            // The package's configuration providers (the editor creates them when a file opens) follow the compiler: after
            // the build it runs the view compiler and, once its result is read, reports the project's configuration changed.
            var configurationProvider = host.Get<DotvvmConfigurationProvider>();
            var compilerManager = host.Get<DotvvmCompilerManager>();
            var (started, finished) = (false, false);
            var refreshed = new TaskCompletionSource<bool>();
            compilerManager.ConfigurationChanged += name => started = true;
            compilerManager.CompilationFinished += (p, output) => finished = started;
            configurationProvider.ProjectConfigChanged += name => { if (finished) refreshed.TrySetResult(true); };

            var build = host.Dte.Solution.SolutionBuild;
            var hierarchy = host.Solution.Projects.First(p => p.ProjectFilePath == project.ProjectFilePath);
            build.BuildProject(build.ActiveConfiguration.Name, hierarchy.Project.UniqueName, true);
            var roslynProject = host.Workspace.CurrentSolution.Projects.First(p => p.FilePath == project.ProjectFilePath);
            var lines = (await roslynProject.GetCompilationAsync()).GetDiagnostics()
                .Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => "Build error: " + d).ToList();
            lines.Add($"Build {(build.LastBuildInfo == 0 ? "succeeded" : "failed")}: {roslynProject.OutputFilePath}");
            if (build.LastBuildInfo == 0)
            {
                // Wait for the view compiler's result (or its error bar); with the compiler turned off in the options, only
                // for the configuration change.
                var compilerOn = (await DotvvmCompilerOptionsPage.GetStoredOptionsAsync()).Enabled;
                var waited = TimeSpan.Zero;
                while (!refreshed.Task.IsCompleted && waited < CompilerWait && (compilerOn || !started)
                       && !host.InfoBars.Bars.Any(b => b.Text == ErrorReportingService.DotvvmCompilerException.Message))
                {
                    await Task.Delay(100);
                    waited += TimeSpan.FromMilliseconds(100);
                }
                // The Error List is filled on the main thread after the result.
                await Task.Delay(500);
            }

            lines.Add("Error List:");
            lines.AddRange(host.TaskList.Describe().Select(t => "  " + t));
            lines.Add("Info bars:");
            lines.AddRange(host.InfoBars.Describe().Select(b => "  " + b));
            if (line != null && column != null)
                lines.AddRange(await CompleteAsync(document, line.Value, column.Value));
            return lines;
        }
    }
}
