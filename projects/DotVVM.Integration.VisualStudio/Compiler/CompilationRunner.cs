/*
 * Runs the DotVVM view compiler as a separate process for one project and collects its console
 * output. RunAsync gets a disposable copy of the compiler from the temporary-compiler provider,
 * resolves how the compiler is started, and builds a JSON options object from the stored
 * Tools/Options settings. It then launches the process with those options on the command line.
 * Output lines are sorted by their first character into normal and call-stack text for the logger,
 * while the raw standard output goes back to the caller. Once the copy exists, it is disposed
 * after the run whether the run succeeded or threw.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.BindingRedirects;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.VSShared.ToolsOptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Compiler
{
    public class CompilationRunner : ICompilationRunner
    {
        /// <summary>
        /// Injected once through the constructor; a runner is bound to the single project it was
        /// created for.
        /// </summary>
        private readonly ITemporaryCompilerProvider temporaryCompilerProvider;
        private readonly IDotvvmCompilerPathResolver dotvvmCompilerPathResolver;
        private readonly ICompilerLogger logger;

        private readonly ProjectInfo project;

        public CompilationRunner(
            ITemporaryCompilerProvider temporaryCompilerProvider,
            IDotvvmCompilerPathResolver dotvvmCompilerPathResolver,
            ICompilerLogger logger,
            ProjectInfo project
        )
        {
            this.temporaryCompilerProvider = temporaryCompilerProvider;
            this.dotvvmCompilerPathResolver = dotvvmCompilerPathResolver;
            this.project = project;
            this.logger = logger;
        }

        public async Task<string> RunAsync()
        {
            var temporaryCompiler = await temporaryCompilerProvider.CreateTemporaryCompilerAsync(project);
            // For .NET Core projects it is this resolved path, not the temporary copy, that the
            // process runs (see CreateProcessStartInfo).
            var compilerStartInfo = await dotvvmCompilerPathResolver.GetCompilerPathAsync(project);

            var options = await DotvvmCompilerOptionsPage.GetStoredOptionsAsync();
            var arguments = CreateCompilerOptions(project, options.ResolveConfiguration, checkBindings: options.CheckViewsForErrors);

            var startInfo = CreateProcessStartInfo(compilerStartInfo, temporaryCompiler, arguments);

            try
            {
                using (Process compilerProcess = new Process())
                {
                    compilerProcess.StartInfo = startInfo;
                    compilerProcess.Start();
                    // Both pipes are drained asynchronously before waiting, so a compiler that
                    // writes more than a pipe buffer holds cannot stall waiting for a reader while
                    // this method waits for it to exit.
                    var standardOutputTask = compilerProcess.StandardOutput.ReadToEndAsync();
                    var standardErrorTask = compilerProcess.StandardError.ReadToEndAsync();
                    // Waits at most 30 seconds on a pool thread so the calling thread is not
                    // blocked; a timeout is not reported, the process is simply killed next.
                    await Task.Run(() => compilerProcess.WaitForExit(30000));
                    // Killing a hung compiler closes its pipes, which lets the two pending reads
                    // complete instead of waiting indefinitely.
                    EnsureCompilerKilled(compilerProcess);
                    string standardOutput = await standardOutputTask;
                    string standardError = await standardErrorTask;

                    var standardOutputFiltered = FilterStandardOutput(standardOutput);

                    logger.LogInfo(standardOutputFiltered.Item1);
                    logger.LogDebug(standardOutput);
                    logger.LogError(standardError);
                    logger.LogCallStack(standardOutputFiltered.Item3);

                    // Callers receive the unfiltered output, still including the '#' and '!'
                    // lines.
                    return standardOutput;
                }
            }
            catch (Exception e)
            {
                logger.LogError($"{Environment.NewLine}***Exception*** \n{e} {Environment.NewLine}***Exception***");
                throw;
            }
            finally
            {
                // Runs on both success and failure, so the copied compiler and its folder are
                // removed after each run.
                temporaryCompiler?.Dispose();
                logger.LogInfo($"Resources allocated for {project.Name} disposed.");
            }
        }

        /// <summary>
        /// Splits on '\n' and sorts each line by its first character: '#' lines are debug, '!'
        /// lines are call stack, all others plain text. Substring(1) drops only the first character
        /// of the joined call stack, so "a\n#d\n!x\n!y" yields ("a", "#d", "x\n!y") and later
        /// call-stack lines keep their '!'. With "\r\n" output, each line keeps its trailing '\r'.
        /// </summary>
        private (string, string, string) FilterStandardOutput(string standardOutput)
        {

            var stdout = "";
            var debug = "";
            var callstack = "";
            var lines = standardOutput.Split('\n');
            stdout = lines.Where(s => !s.StartsWith("#") && !s.StartsWith("!")).StringJoin("\n");
            debug = lines.Where(s => s.StartsWith("#")).StringJoin("\n");
            callstack = lines.Where(s => s.StartsWith("!")).StringJoin("\n");
            if (callstack.Length > 0)
            {
                callstack = callstack.Substring(1);
            }

            return (stdout, debug, callstack);
        }

        /// <summary>
        /// The exit check and Kill can race with the process ending by itself, so any exception
        /// here is swallowed.
        /// </summary>
        private void EnsureCompilerKilled(Process compilerProcess)
        {
            try
            {
                if (compilerProcess?.HasExited == false)
                {
                    compilerProcess?.Kill();
                }
            }
            catch
            {
            } // we don't want PCE or similar weird stuff, when killing compiler is not successfull we don't really care
        }

        /// <summary>
        /// For .NET Core projects the host is "dotnet" with the quoted compiler path as its first
        /// argument; otherwise the temporary copy is started directly. Redirecting the streams
        /// requires UseShellExecute to be false.
        /// </summary>
        private ProcessStartInfo CreateProcessStartInfo(CompilerStartInfo compilerStartInfo,
            TemporaryCompiler temporaryCompiler,
            JObject compilerConfig,
            params string[] assemblyPaths)
        {
            var processFilePath = compilerStartInfo.IsDotnetCore
                ? "dotnet"
                : temporaryCompiler.CompilerPath;
            var processArgument = compilerStartInfo.IsDotnetCore
                ? $"\"{compilerStartInfo.CompilerPath}\""
                : string.Empty;
            var startInfo = new ProcessStartInfo(processFilePath)
            {
                CreateNoWindow = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = compilerStartInfo.WorkingDirectory
            };
            
            // RunAsync passes no assemblyPaths, so there the search path is just the resolved
            // dependency paths joined by commas, or empty when there are none.
            var searchpath =
               string.Join(",", assemblyPaths.Concat(compilerStartInfo.DependencyPaths ?? new string[0]));
            startInfo.EnvironmentVariables.Add("assemblySearchPath", searchpath);
            // Duplicates the JSON option WebSiteAssembly as an environment variable for the
            // compiler process.
            startInfo.EnvironmentVariables.Add("webAssemblyPath", compilerConfig["WebSiteAssembly"].ToString());
            // The options are serialized on one line and every double quote is backslash-escaped,
            // so the whole JSON stays one quoted argument: {"FullCompile":false} becomes --json
            // "{\"FullCompile\":false}".
            startInfo.Arguments = $@"{processArgument} --json ""{compilerConfig.ToString(Formatting.None).Replace(@"""", @"\""") }""";
            
            return startInfo;
        }

        /// <summary>
        /// Overload without a file list, which leaves DothtmlFiles null.
        /// </summary>
        private JObject CreateCompilerOptions(ProjectInfo projectInfo, bool config = false, bool dothtmlMap = true, bool checkBindings = true)
        {
            return CreateCompilerOptions(projectInfo, null, config, dothtmlMap, checkBindings);
        }

        /// <summary>
        /// FullCompile is always false here, and a null file list becomes a JSON null for
        /// DothtmlFiles. WebSitePath is the folder holding the project file, e.g. C:\Web\Web.csproj
        /// gives C:\Web.
        /// </summary>
        private JObject CreateCompilerOptions(ProjectInfo projectInfo, string[] files, bool config = false, bool dothtmlMap = true, bool checkBindings = true)
        {
            JArray jArray = files == null ? null : new JArray(files);
            return new JObject
            {
                ["WebSiteAssembly"] = projectInfo.OutputAssembly,
                ["WebSitePath"] = Path.GetDirectoryName(projectInfo.FullName),
                ["FullCompile"] = false,
                ["SerializeConfig"] = config,
                ["DothtmlFiles"] = jArray,
                ["OutputResolvedDothtmlMap"] = dothtmlMap,
                ["CheckBindingErrors"] = checkBindings
            };
        }
    }
}
