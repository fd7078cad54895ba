// The example host's build: Visual Studio's part of it. The solution build (DteSolution.cs) compiles each project with
// Roslyn into its output folder (bin/) with its references copied beside it, and the DTE's build events report the
// project's build as done, which the package listens to (it then runs the view compiler). The build job prints the
// Error List's entries and the info bars, and can then complete at a point of the open file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.InfoBarService;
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
            var roslynProject = host.Workspace.CurrentSolution.GetProject(project.RoslynProject.Id);
            var lines = (await roslynProject.GetCompilationAsync()).GetDiagnostics()
                .Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => "Build error: " + d).ToList();
            lines.Add($"Build {(build.LastBuildInfo == 0 ? "succeeded" : "failed")}: {roslynProject.OutputFilePath}");
            if (build.LastBuildInfo == 0)
            {
                // Wait for the view compiler's result (or its error bar).
                var waited = TimeSpan.Zero;
                while (!refreshed.Task.IsCompleted && waited < CompilerWait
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

        /// <summary>
        /// Visual Studio's build of one project: its assembly is emitted into the output path and the references the
        /// framework lacks are copied beside it. False when the compilation has errors.
        /// </summary>
        public static bool Emit(Project project)
        {
            var output = project.OutputFilePath;
            var assembly = new MemoryStream();
            var result = project.GetCompilationAsync().GetAwaiter().GetResult().Emit(assembly);
            if (!result.Success)
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(output));
            Replace(output, file => File.WriteAllBytes(file, assembly.ToArray()));
            var frameworkFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);
            foreach (var reference in project.MetadataReferences.OfType<PortableExecutableReference>()
                         .Where(r => Path.GetDirectoryName(r.FilePath) != frameworkFolder))
                CopyLocal(reference.FilePath, Path.GetDirectoryName(output));
            return true;
        }

        /// <summary>
        /// Writes a new file in place of the old one (a view compiler still reading the old file keeps its copy).
        /// </summary>
        private static void Replace(string file, Action<string> write)
        {
            var written = file + ".new";
            write(written);
            if (File.Exists(file))
                File.Delete(file);
            File.Move(written, file);
        }

        /// <summary>Copies the assembly and, recursively, the assemblies it references that lie beside it.</summary>
        private static void CopyLocal(string assembly, string outputFolder)
        {
            var target = Path.Combine(outputFolder, Path.GetFileName(assembly));
            if (File.Exists(target) && File.GetLastWriteTimeUtc(target) >= File.GetLastWriteTimeUtc(assembly)) return;
            Replace(target, file => File.Copy(assembly, file));
            using (var reader = new PEReader(File.OpenRead(assembly)))
            {
                var metadata = reader.GetMetadataReader();
                foreach (var name in metadata.AssemblyReferences.Select(r => metadata.GetString(metadata.GetAssemblyReference(r).Name)))
                {
                    var dependency = Path.Combine(Path.GetDirectoryName(assembly), name + ".dll");
                    if (File.Exists(dependency))
                        CopyLocal(dependency, outputFolder);
                }
            }
        }
    }
}
