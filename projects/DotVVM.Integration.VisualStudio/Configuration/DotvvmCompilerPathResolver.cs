/*
 * Works out how to start the DotVVM compiler for a project, returning a CompilerStartInfo with the
 * compiler's path, whether it runs on .NET Core, and the project's folder as working directory, or
 * null. For Visual Studio projects it looks for the compiler beside the referenced
 * DotVVM.Framework assembly and in the solution's packages folder. A .NET Core project with
 * nothing found there falls back to the dotvvm-compiler command.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    internal class DependencyPathDescriptor
    {
        public string[] PossiblePackagePaths { get; set; }
        public string LibPath { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
    }

    [Export]
    [Export(typeof(IDotvvmCompilerPathResolver))]
    public class DotvvmCompilerPathResolver : IDotvvmCompilerPathResolver
    {
        private readonly IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public DotvvmCompilerPathResolver(IProjectSystemService projectSystemService)
        {
            this.projectSystemService = projectSystemService;
        }
        public async Task<CompilerStartInfo> GetCompilerPathAsync(ProjectInfo project)
        {
            if (Path.GetFileName(await projectSystemService.GetCurrentSolutionFileName()) == "DotVVM.sln")
            {
                if(project.IsDotNetCore)
                    return null;
                else 
                    return GetDotVVMProjectCompilerPath();
            }
            else if (project.IsVsProject)
            {
                // .NET Core projects try the package locations first and fall back to the
                // command-line tool, so they get a non-null result; other projects get null when
                // no packaged compiler file exists.
                if (project.IsDotNetCore)
                    return await GetCompilerFromPackagesPathAsync(project) ?? GetDotNetCoreCompilerPath(project);
                else
                    return await GetCompilerFromPackagesPathAsync(project);
            }
            else
                return null;
        }

        private CompilerStartInfo GetDotVVMProjectCompilerPath()
        {
            return null;
        }

        private CompilerStartInfo GetDotNetCoreCompilerPath(ProjectInfo currentProject)
        {
            // The command name carries no directory, and the working directory is the project
            // file's folder; for a project at C:/src/App/App.csproj that is C:/src/App.
            return new CompilerStartInfo
            {
                CompilerPath = "dotvvm-compiler",
                IsDotnetCore = true,
                DependencyPaths = new string[0],
                WorkingDirectory = Path.GetDirectoryName(currentProject.FullName)
            };
        }

        /// <summary>
        /// Only references named DotVVM.Framework (compared ignoring case) are examined, and for
        /// each one three locations are tried in order; a reference with no path is skipped.
        /// </summary>
        private async Task<CompilerStartInfo> GetCompilerFromPackagesPathAsync(ProjectInfo project)
        {
            bool isCoreProject = project.IsDotNetCore;

            var references = await projectSystemService.GetAllProjectReferences(project);

            foreach (var reference in references)
            {
                if (string.Equals(reference.Name, "DotVVM.Framework", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (string.IsNullOrEmpty(reference.Path))
                        continue;
                    // The referenced assembly's folder, with backslashes turned to slashes. For
                    // .../dotvvm/V/lib/T/DotVVM.Framework.dll this is .../dotvvm/V/lib/T, so the
                    // first candidate is .../lib/T/dnc/DotVVM.Compiler.dll for .NET Core or
                    // .../lib/T/DotVVM.Compiler.exe otherwise.
                    string compilerPath = Path.GetDirectoryName(reference.Path).Replace('\\', '/');
                    var compilerFilename = compilerPath + (isCoreProject ? "/dnc/DotVVM.Compiler.dll" : "/DotVVM.Compiler.exe");
                    if (File.Exists(compilerFilename))
                        return new CompilerStartInfo
                        {
                            CompilerPath = compilerFilename,
                            IsDotnetCore = isCoreProject,
                            WorkingDirectory = Path.GetDirectoryName(project.FullName)
                        };
                    // Going up two folders reaches the package root, so the example gives
                    // .../dotvvm/V/tools/dnc/DotVVM.Compiler.dll or
                    // .../dotvvm/V/tools/DotVVM.Compiler.exe.
                    compilerFilename = Path.GetDirectoryName(Path.GetDirectoryName(compilerPath)) + "/tools" + (isCoreProject ? "/dnc/DotVVM.Compiler.dll" : "/DotVVM.Compiler.exe");
                    if (File.Exists(compilerFilename))
                        return new CompilerStartInfo
                        {
                            CompilerPath = compilerFilename,
                            IsDotnetCore = isCoreProject,
                            WorkingDirectory = Path.GetDirectoryName(project.FullName)
                        };

                    // The third place is a packages folder next to the solution file; if it is
                    // missing, the whole search returns null at once, even if later references
                    // would match.
                    var packagesPath = Path.Combine(Path.GetDirectoryName(await projectSystemService.GetCurrentSolutionFileName()), "packages");
                    if (!Directory.Exists(packagesPath))
                        return null;
                    // Folders are matched by name prefix: for version V, the first listed folder
                    // starting with "DotVVM.V" is taken, so with version 1.1 a folder named
                    // DotVVM.1.10 would also match.
                    var compilerFolder = Directory.GetDirectories(packagesPath).Select(Path.GetFileName).FirstOrDefault(d => d.StartsWith("DotVVM." + reference.Version));
                    if (compilerFolder != null)
                    {
                        compilerFilename = Path.Combine(packagesPath, compilerFolder, "tools", isCoreProject ? "dnc/DotVVM.Compiler.dll" : "DotVVM.Compiler.exe");
                        if (File.Exists(compilerFilename))
                            return new CompilerStartInfo
                            {
                                CompilerPath = compilerFilename,
                                IsDotnetCore = isCoreProject,
                                WorkingDirectory = Path.GetDirectoryName(project.FullName)
                            };
                    }

                }
            }
            // Reached when no DotVVM.Framework reference has a compiler file in any of the tried
            // places.
            return null;
        }
    }
}
