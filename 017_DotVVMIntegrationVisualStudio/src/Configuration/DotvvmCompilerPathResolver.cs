/*
 * Works out how to start the DotVVM compiler for a project and returns a CompilerStartInfo, or
 * null when no compiler is found. Inside a solution whose file is named DotVVM.sln, the compiler
 * comes from the DotVVM.Compiler or DotVVM.Compiler.Light projects in that solution. Otherwise,
 * for Visual Studio projects, it searches the project's DotVVM.Framework references for a compiler
 * file beside the assembly, in the package's tools folder, or in the solution's packages folder by
 * version. .NET Core projects with no packaged compiler fall back to the dotvvm-compiler command
 * run from the project directory.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.LanguageServices;

using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export]
    [Export(typeof(IDotvvmCompilerPathResolver))]
    public class DotvvmCompilerPathResolver : IDotvvmCompilerPathResolver
    {
        private readonly IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public DotvvmCompilerPathResolver(
            IProjectSystemService projectSystemService)
        {
            this.projectSystemService = projectSystemService;
        }

        /// <summary>
        /// The result depends on the solution file name first, then on IsVsProject, then on
        /// IsDotNetCore.
        /// </summary>
        public async Task<CompilerStartInfo> GetCompilerPathAsync(ProjectInfo project)
        {
            // Only the file name is compared, so the special case applies wherever the solution
            // sits on disk.
            var solutionName = Path.GetFileName(await projectSystemService.GetCurrentSolutionFileNameAsync());
            // Special case -> we are in the DotVVM Solution.
            if (solutionName == $"DotVVM.sln")
            {
                // In the DotVVM solution, .NET Core projects use the light compiler command, and
                // others use the DotVVM.Compiler project's output.
                if (project.IsDotNetCore)
                {
                    return await this.GetDotVVMProjectCompilerLightPathAsync(project);
                }

                return await this.GetDotVVMProjectCompilerPathAsync();
            }
            else if (project.IsVsProject)
            {
                // The ?? fallback means this branch never yields null for .NET Core: a missing
                // packaged compiler still gives the dotvvm-compiler command.
                if (project.IsDotNetCore)
                {
                    return await this.GetCompilerFromPackagesPathAsync(project) ??
                        this.GetDotNetCoreCompilerPath(project);
                }
                else
                {
                    // we are in net framework and not nuget project estimate that we are in solution with packages folder
                    return await this.GetCompilerFromPackagesPathAsync(project);
                }
            }

            // Projects outside DotVVM.sln that are not Visual Studio projects get no compiler.
            return null;
        }

        private async Task<CompilerStartInfo> GetDotVVMProjectCompilerPathAsync()
        {
            const string CompilerProjectName = "DotVVM.Compiler";

            var compilerProject = await this.projectSystemService.GetProjectInfoByNameAsync(CompilerProjectName);

            // The pattern matches only when the project exists, OutputAssembly is non-null and its
            // Value is non-null, binding that Value as the compiler path.
            if (compilerProject?.OutputAssembly is { Value: {} compilerOutputAssembly })
            {
                return new CompilerStartInfo
                {
                    CompilerPath = compilerOutputAssembly,
                    IsDotnetCore = false
                };
            }

            return null;
        }

        private async Task<CompilerStartInfo> GetDotVVMProjectCompilerLightPathAsync(ProjectInfo currentProject)
        {
            const string LightCompilerProjectName = "DotVVM.Compiler.Light";

            var compilerProject = await this.projectSystemService.GetProjectInfoByNameAsync(LightCompilerProjectName);

            // The light compiler project only has to exist; its output is not used, and the start
            // info runs the dotvvm-compiler command from the current project's folder.
            if (compilerProject != null)
            {
                return new CompilerStartInfo
                {
                    CompilerPath = "dotvvm-compiler",
                    IsDotnetCore = true,
                    DependencyPaths = new string[0],
                    WorkingDirectory = Path.GetDirectoryName(currentProject.FullName),
                };
            }

            return null;
        }

        /// <summary>
        /// Unconditional fallback with the same start info as the light compiler case, with no
        /// dependency paths.
        /// </summary>
        private CompilerStartInfo GetDotNetCoreCompilerPath(ProjectInfo currentProject)
            => new CompilerStartInfo
            {
                CompilerPath = "dotvvm-compiler",
                IsDotnetCore = true,
                DependencyPaths = new string[0],
                WorkingDirectory = Path.GetDirectoryName(currentProject.FullName),
            };

        private async Task<CompilerStartInfo> GetCompilerFromPackagesPathAsync(ProjectInfo project)
        {
            var isCoreProject = project.IsDotNetCore;
            // References are checked in order, and the first one that yields an existing compiler
            // file wins.
            foreach (var reference in await this.projectSystemService.GetAllProjectReferencesAsync(project))
            {
                // Only references named DotVVM.Framework (case-insensitive) with a known path are
                // considered.
                if (string.Equals(reference.Name, "DotVVM.Framework", StringComparison.CurrentCultureIgnoreCase) &&
                    !string.IsNullOrEmpty(reference.Path))
                {
                    // Backslashes become forward slashes so the "/"-joined suffixes below form one
                    // consistent path.
                    var dir = Path.GetDirectoryName(reference.Path).Replace('\\', '/');
                    // For dir ".../DotVVM.2.0.0/lib/net461" this tries
                    // ".../lib/net461/dnc/DotVVM.Compiler.dll" for .NET Core, or
                    // ".../lib/net461/DotVVM.Compiler.exe" otherwise.
                    var potentialPath = dir + (isCoreProject ? "/dnc/DotVVM.Compiler.dll" : "/DotVVM.Compiler.exe");
                    if (File.Exists(potentialPath))
                    {
                        return new CompilerStartInfo
                        {
                            CompilerPath = potentialPath,
                            IsDotnetCore = isCoreProject,
                            WorkingDirectory = Path.GetDirectoryName(project.FullName),
                        };
                    }
                    // Going up two folders from ".../DotVVM.2.0.0/lib/net461" reaches the package
                    // root, giving ".../DotVVM.2.0.0/tools/DotVVM.Compiler.exe" (or
                    // tools/dnc/DotVVM.Compiler.dll for .NET Core).
                    potentialPath = Path.GetDirectoryName(Path.GetDirectoryName(dir)) + "/tools" + (isCoreProject ? "/dnc/DotVVM.Compiler.dll" : "/DotVVM.Compiler.exe");
                    if (File.Exists(potentialPath))
                    {
                        return new CompilerStartInfo
                        {
                            CompilerPath = potentialPath,
                            IsDotnetCore = isCoreProject,
                            WorkingDirectory = Path.GetDirectoryName(project.FullName),
                        };
                    }

                    // if we don't get compiler path because of version mismatch in project file and package folder we try find package of correct version manualy
                    // because we can't expect to have nuget package folder near solution we try pass it with path to compiler in property
                    var solutionFolder = Path.Combine(Path.GetDirectoryName(await this.projectSystemService.GetCurrentSolutionFileNameAsync()), "packages");
                    // A missing packages folder ends the whole search with null, even if later
                    // references remain unchecked.
                    if (!Directory.Exists(solutionFolder))
                    {
                        return null;
                    }

                    // Takes the first subfolder whose name starts with "DotVVM." plus the
                    // referenced version. For version 2.0.0 this matches "DotVVM.2.0.0", and also
                    // any longer name with that prefix.
                    var frameworkFolder = Directory.GetDirectories(solutionFolder).Select(s => Path.GetFileName(s)).FirstOrDefault(d => d.StartsWith("DotVVM." + reference.Version));
                    if (frameworkFolder != null)
                    {
                        // Here the tools folder sits directly under the matched package folder.
                        potentialPath = Path.Combine(solutionFolder, frameworkFolder, "tools", isCoreProject ? "dnc/DotVVM.Compiler.dll" : "DotVVM.Compiler.exe");
                        if (File.Exists(potentialPath))
                        {
                            return new CompilerStartInfo
                            {
                                CompilerPath = potentialPath,
                                IsDotnetCore = isCoreProject,
                                WorkingDirectory = Path.GetDirectoryName(project.FullName),
                            };
                        }
                    }
                }
            }

            // Reached when no DotVVM.Framework reference led to an existing compiler file.
            return null;
        }
    }
}
