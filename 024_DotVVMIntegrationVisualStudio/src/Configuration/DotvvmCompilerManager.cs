/*
 * Runs the external DotVVM compiler as a child process to read a project's serialized
 * configuration. GetConfiguration builds a JSON options object, and ExecCompiler resolves the
 * compiler through DotvvmCompilerPathResolver. It starts the compiler with the options as an
 * escaped --json argument, and passes the project output folder plus dependency paths in an
 * assemblySearchPath environment variable. Standard output lines are sorted into info, exception
 * and result buffers. Any exception text or standard error output makes the run return null;
 * otherwise the result is parsed and its Configuration property returned. After a successful
 * build, ConfigurationChanged is raised half a second later so consumers drop cached results.
 */
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.NotificationService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    /// <summary>
    /// Describes how to launch the compiler. When IsDotnetCore is set, CompilerPath becomes an
    /// argument to dotnet rather than the executable itself.
    /// </summary>
    public class CompilerStartInfo
    {
        public string CompilerPath { get; set; }

        public string[] DependencyPaths { get; set; }

        public bool IsDotnetCore { get; set; }

        public string WorkingDirectory { get; set; }
    }

    [Export(typeof(DotvvmCompilerManager))]
    public class DotvvmCompilerManager
    {
        public event Action<string> ConfigurationChanged;

        private readonly ErrorReportingService errorReportingService;
        private readonly DotvvmCompilerPathResolver dotvvmCompilerPathResolver;
        private readonly IProjectSystemEventsService projectSystemEventsService;
        private readonly IEnvironmentConfigurationProvider environmentConfigurationProvider;

        /// <summary>
        /// Both switches are read from the environment configuration on every access, so a changed
        /// setting applies to the next run.
        /// </summary>
        public bool ReportCompilerFailures => environmentConfigurationProvider.GetConfiguration().GetPersistent().ReportCompilerFailures;
        public bool ReportCompilerFailuresToOutputWindow => environmentConfigurationProvider.GetConfiguration().GetPersistent().ReportCompilerFailuresToOutputWindow;

        [ImportingConstructor]
        public DotvvmCompilerManager(
            DotvvmCompilerPathResolver dotvvmCompilerPathResolver,
            ErrorReportingService errorReportingService,
            IProjectSystemEventsService projectSystemEventsService,
            IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            this.errorReportingService = errorReportingService;
            this.projectSystemEventsService = projectSystemEventsService;
            this.environmentConfigurationProvider = environmentConfigurationProvider;
            this.dotvvmCompilerPathResolver = dotvvmCompilerPathResolver;
            this.projectSystemEventsService.BuildProjectConfigDone += ProjectSystemEventsService_BuildProjectConfigDone;
        }

        /// <summary> Gets the configuration for project by asynchronously executing the DotVVM compiler in background. </summary>
        public async Task<JObject> GetConfiguration(ProjectInfo project)
        {
            var startTime = System.Environment.TickCount;
            var options = InitOptions(project, config: true);
            // ConfigureAwait(false) lets the rest of this method continue off the caller's
            // context.
            var result = await ExecCompiler(options, project).ConfigureAwait(false);
            if (ReportCompilerFailuresToOutputWindow)
            {
                DotvvmOutputWindow.WriteLine($"DotVVM Compiler finished in {System.Environment.TickCount - startTime} ms.");
            }
            // A failed run yields null, and so does a missing or non-object Configuration
            // property.
            return result?["Configuration"] as JObject;
        }

        public bool CanHandleProject(ProjectInfo project)
        {
            // Without a known output assembly there is no folder to inspect, so the project is
            // rejected.
            if (project.OutputAssembly.Value != null)
            {
                string outputDirectory = Path.GetDirectoryName(project.OutputAssembly.Value);
                // Accepts the project if DotVVM.Framework.dll sits in the output folder, or if the
                // project's deps.json there mentions it. For a project named Web, that is
                // Web.deps.json, and the check is a plain substring search.
                return File.Exists(Path.Combine(outputDirectory, "DotVVM.Framework.dll")) ||
                    (File.Exists(Path.Combine(outputDirectory, $"{project.Name}.deps.json")) &&
                    File.ReadAllText(Path.Combine(outputDirectory, $"{project.Name}.deps.json")).Contains("DotVVM.Framework.dll"));
            }
            return false;
        }

        private Process CreateCompiler(CompilerStartInfo csi, JObject config, params string[] assemblyPaths)
        {
            // For .NET Core the process is dotnet and the quoted tool name leads the arguments,
            // for example dotnet "dotvvm-compiler" --json "...". Otherwise the compiler executable
            // runs directly with no leading argument.
            string fileName = csi.IsDotnetCore ? "dotnet" : csi.CompilerPath;
            string compilerPath = csi.IsDotnetCore ? $"\"{csi.CompilerPath}\"" : string.Empty;
            // Redirection requires UseShellExecute to be false, and the asynchronous line reads in
            // ExecCompiler depend on these redirects.
            var startInfo = new ProcessStartInfo($"{fileName}")
            {
                CreateNoWindow = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = csi.WorkingDirectory
            };

            // For example, the output folder C:/app/bin with null DependencyPaths gives just
            // "C:/app/bin"; extra paths are appended after commas.
            string assemblySearchPath = string.Join(
                ",", assemblyPaths
                    .Concat(csi.DependencyPaths ?? new string[0]));

            startInfo.EnvironmentVariables.Add("assemblySearchPath", assemblySearchPath);

            // Inner quotes are backslash-escaped so the whole JSON stays one argument: {"A":1}
            // becomes --json "{\"A\":1}".
            startInfo.Arguments = $"{compilerPath} --json \"" +
                                  config.ToString(Formatting.None)
                                        .Replace("\"", "\\\"") +
                                  "\"";

            if (ReportCompilerFailuresToOutputWindow)
            {
                DotvvmOutputWindow.WriteLine($"SET assemblySearchPath={assemblySearchPath}");
                DotvvmOutputWindow.WriteLine($"\"{startInfo.FileName}\" {startInfo.Arguments}");
            }

            return new Process { StartInfo = startInfo };
        }

        private async Task<JObject> ExecCompiler(JObject options, ProjectInfo project)
        {
            // Declared outside the try so the finally block can kill the process on every exit
            // path.
            Process compilerProc = null;
            try
            {
                CompilerStartInfo csi;

                try
                {
                    // A null start info means no compiler was located; this is reported and no
                    // process is created.
                    csi = dotvvmCompilerPathResolver.GetCompilerPath(project);
                    if (csi == null)
                    {
                        errorReportingService.ReportError(ErrorReportingService.DotvvmCompilerNotFound, project.Name);
                        return null;
                    }

                    compilerProc = CreateCompiler(csi, options,
                        Path.GetDirectoryName(project.OutputAssembly.Value));
                    if (compilerProc == null)
                    {
                        return null;
                    }

                    var resultJson = new StringBuilder();
                    var exceptionJson = new StringBuilder();
                    var resultError = new StringBuilder();
                    var infos = new List<string>();
                    // Handlers are attached before Start and the Begin...ReadLine calls, so every
                    // line is collected.
                    compilerProc.OutputDataReceived += (s, e) => HandleStandardOutput(e, infos, exceptionJson, resultJson);
                    // Error lines are concatenated without separators, and any of them marks the
                    // run as failed.
                    compilerProc.ErrorDataReceived += (s, e) => resultError.Append(e.Data);
                    compilerProc.Start();
                    compilerProc.BeginErrorReadLine();
                    compilerProc.BeginOutputReadLine();
                    // The wait runs on the thread pool so the caller is not blocked, with a 10
                    // second limit.
                    bool timedOut = await Task.Run(() =>
                    {
                        if (!compilerProc.WaitForExit(10000)) return true;
                        // The parameterless overload also waits for the redirected output to drain.
                        compilerProc.WaitForExit();
                        return false;
                    });

                    // After a timeout the buffers may hold partial output. If that output cannot
                    // be parsed, the exception lands in the catch below and the run returns null.
                    if (timedOut)
                    {
                        EnsureKilled(compilerProc);
                    }

                    if (ReportCompilerFailures)
                    {
                        ReportCompilerExceptionIfAny(exceptionJson);
                        ReportCompilerErrorIfAny(resultError);
                    }

                    // An empty result buffer makes JObject.Parse throw, which the catch also turns
                    // into null.
                    return HasErrorOccured(exceptionJson, resultError) ? null : JObject.Parse(resultJson.ToString());
                }
                catch (Exception ex)
                {
                    // Every exception ends in null; it is reported only when the setting is on.
                    if (ReportCompilerFailures)
                    {
                        errorReportingService.ReportError(ErrorReportingService.DotvvmCompilerException, ex.GetType().FullName, ex);
                    }
                }
                return null;
            }
            finally
            {
                // Kills the process if it is still running, including after the early returns
                // above; it does nothing once the process has exited.
                EnsureKilled(compilerProc);
            }
        }

        private void ProjectSystemEventsService_BuildProjectConfigDone(object sender, BuildProjectConfigDoneEventArgs e)
        {
            if (e.Success)
            {
                // Failed builds are ignored. Successful ones raise ConfigurationChanged on a
                // thread pool thread after a 500 ms delay.
                Task.Delay(500).ContinueWith(s =>
                {
                    RefreshCompiler(e.ProjectName);
                });
            }
        }

        private static void EnsureKilled(Process compilerProc)
        {
            try
            {
                // HasExited throws for a process that never started, and Kill can race an exit;
                // both are swallowed.
                if (compilerProc?.HasExited == false) compilerProc?.Kill();
            }
            catch
            {
                // ignored.
            }
        }

        private static bool HasErrorOccured(StringBuilder exceptionJson, StringBuilder resultError)
        {
            // Either buffer being non-empty counts as failure, even when result JSON was also
            // produced.
            return !string.IsNullOrEmpty(exceptionJson.ToString()) || !string.IsNullOrEmpty(resultError.ToString());
        }

        private void ReportCompilerExceptionIfAny(StringBuilder errorBuilder)
        {
            if (string.IsNullOrEmpty(errorBuilder.ToString()))
            {
                return;
            }

            try
            {
                // The '!' lines are read as one ExceptionInfo; malformed JSON is ignored without a
                // report.
                var exceptionInfo = JsonConvert.DeserializeObject<ExceptionInfo>(errorBuilder.ToString());
                if (exceptionInfo != null)
                {
                    errorReportingService.ReportError(ErrorReportingService.DotvvmCompilerException, exceptionInfo.ClassName, exceptionInfo);
                }
            }
            catch
            {
                // ignored.
            }
        }

        private void ReportCompilerErrorIfAny(StringBuilder errorBuilder)
        {
            var error = errorBuilder.ToString();
            if (string.IsNullOrEmpty(error))
            {
                return;
            }

            try
            {
                errorReportingService.ReportError(ErrorReportingService.DotvvmCompilerException, error);
            }
            catch
            {
                // ignored.
            }
        }

        /// <summary>
        /// Sorts each output line by its first character. A '#' line is stored in infos without the
        /// marker, a '!' line is added to the exception JSON without the marker, and any other line
        /// is result JSON. Empty lines and the null end-of-stream signal are skipped.
        /// </summary>
        private static void HandleStandardOutput(DataReceivedEventArgs e, List<string> infos, StringBuilder exceptionJson, StringBuilder resultJson)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                if (e.Data[0] == '#')
                {
                    infos.Add(e.Data.Substring(1));
                    return;
                }
                else if (e.Data[0] == '!')
                {
                    exceptionJson.AppendLine(e.Data.Substring(1));
                    return;
                }
                else
                {
                    resultJson.AppendLine(e.Data);
                }
            }
        }

        /// <summary>
        /// Overload for runs that name no dothtml files, such as the configuration request.
        /// </summary>
        private JObject InitOptions(ProjectInfo project, bool config = false, bool dothtmlMap = true, bool checkBindings = true)
        {
            return InitOptions(project, new string[0], config, dothtmlMap, checkBindings);
        }

        private JObject InitOptions(ProjectInfo project, string[] files, bool config = false, bool dothtmlMap = true, bool checkBindings = true)
        {
            // WebSitePath is the project file's folder. SerializeConfig follows the config flag,
            // which GetConfiguration sets so the output carries a Configuration property.
            return new JObject
            {
                ["WebSiteAssembly"] = project.OutputAssembly.Value,
                ["WebSitePath"] = Path.GetDirectoryName(project.FullName),
                ["FullCompile"] = false,
                ["SerializeConfig"] = config,
                ["DothtmlFiles"] = new JArray(files),
                ["OutputResolvedDothtmlMap"] = dothtmlMap,
                ["CheckBindingErrors"] = checkBindings
            };
        }

        private void RefreshCompiler(string projectName)
        {
            ConfigurationChanged?.Invoke(projectName);
        }
    }
}
