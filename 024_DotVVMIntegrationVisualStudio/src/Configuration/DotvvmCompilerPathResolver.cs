/*
 * Chooses how to launch the DotVVM compiler for a project, or returns null when none is found.
 * Inside a solution file named DotVVM.sln, the compiler comes from projects in that solution. Full
 * .NET projects use the DotVVM.Compiler project's output; .NET Core projects run the
 * dotvvm-compiler tool through dotnet, provided a DotVVM.Compiler.Light project exists. Outside
 * that solution, .NET Core projects get the dotvvm-compiler tool without any check. Full .NET
 * projects get a DotVVM.Compiler.exe found from their DotVVM.Framework reference.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export]
    public class DotvvmCompilerPathResolver
    {
        private readonly IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public DotvvmCompilerPathResolver(IProjectSystemService projectSystemService)
        {
            this.projectSystemService = projectSystemService;
        }

        public CompilerStartInfo GetCompilerPath(ProjectInfo project)
        {
            // The file name comparison is case-sensitive.
            if (Path.GetFileName(projectSystemService.GetCurrentSolutionFileName()) == "DotVVM.sln")
            {
                if (project.IsDotNetCore)
                {
                    return GetDotVVMProjectCompilerLightPath(project);
                }
                else
                {
                    return GetDotVVMProjectCompilerPath();
                }
            }
            else if (project.IsVsProject)
            {
                if (project.IsDotNetCore)
                {
                    return GetDotNetCoreCompilerPath(project);
                }
                else
                {
                    return GetFullDotNetCompilerPath(project);
                }
            }

            // Projects that are not Visual Studio projects, outside DotVVM.sln, get null, which
            // ExecCompiler reports as compiler not found.
            return null;
        }

        private CompilerStartInfo GetDotVVMProjectCompilerPath()
        {
            var compilerProject = projectSystemService.GetProjectInfoByName("DotVVM.Compiler", false);
            string filePath;
            // A missing project or an unknown output assembly both give null.
            if ((filePath = compilerProject?.OutputAssembly.Value) != null)
            {
                // DependencyPaths and WorkingDirectory stay null; CreateCompiler treats null
                // dependency paths as none.
                return new CompilerStartInfo
                {
                    CompilerPath = filePath,
                    IsDotnetCore = false
                };
            }

            return null;
        }

        private CompilerStartInfo GetDotVVMProjectCompilerLightPath(ProjectInfo currentProject)
        {
            var compilerProject = projectSystemService.GetProjectInfoByName("DotVVM.Compiler.Light", false);
            // Only the project's presence is checked; its output is not used, and dotnet runs the
            // tool by name from the current project's folder.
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
        /// Nothing here checks that the tool is installed; the working directory is the project
        /// file's folder.
        /// </summary>
        private CompilerStartInfo GetDotNetCoreCompilerPath(ProjectInfo currentProject)
        {
            return new CompilerStartInfo
            {
                CompilerPath = "dotvvm-compiler",
                IsDotnetCore = true,
                DependencyPaths = new string[0],
                WorkingDirectory = Path.GetDirectoryName(currentProject.FullName),
            };
        }

        /// <summary>
        /// Each DotVVM.Framework reference is tried in turn. The compiler is looked for first
        /// beside the DLL, then in a tools folder two levels up, then in the solution's packages
        /// folder. The first existing file wins.
        /// </summary>
        private CompilerStartInfo GetFullDotNetCompilerPath(ProjectInfo project)
        {
            // search the referenced package and the nuget directory for the matching compiler version.

            foreach (var reference in this.projectSystemService.GetAllProjectReferences(project))
            {
                // Matches the reference name case-insensitively and skips references with no
                // resolved path.
                if (String.Equals(reference.Name, "DotVVM.Framework", StringComparison.CurrentCultureIgnoreCase) &&
                    !string.IsNullOrEmpty(reference.Path))
                {
                    // Backslashes become forward slashes before the candidate paths are built.
                    var directoryPath = Path.GetDirectoryName(reference.Path).Replace('\\', '/');
                    var filePath = directoryPath + "/DotVVM.Compiler.exe";

                    if (File.Exists(filePath))
                    {
                        return new CompilerStartInfo
                        {
                            CompilerPath = filePath,
                        };
                    }

                    // In case the dll is located in the bin/lib folder
                    // look for the exe in the tools folder
                    filePath = Path.GetDirectoryName(Path.GetDirectoryName(directoryPath)) + "/tools/DotVVM.Compiler.exe";

                    // For a reference at packages/DotVVM.1.0.0/lib/net451/DotVVM.Framework.dll,
                    // going two folders up gives packages/DotVVM.1.0.0, so
                    // packages/DotVVM.1.0.0/tools/DotVVM.Compiler.exe is checked.
                    if (File.Exists(filePath))
                    {
                        return new CompilerStartInfo
                        {
                            CompilerPath = filePath
                        };
                    }

                    // The packages folder is expected next to the solution file; if it is absent,
                    // the next reference is tried.
                    var packagesDirectoryPath = Path.Combine(Path.GetDirectoryName(projectSystemService.GetCurrentSolutionFileName()), "packages");
                    if (!Directory.Exists(packagesDirectoryPath))
                    {
                        continue;
                    }
                    // Picks the first folder whose name starts with "DotVVM." followed by the
                    // reference version. A version of 1.1.0 would match a folder named
                    // DotVVM.1.1.0, and the directory order decides among several matches.
                    var directoryName = Directory.GetDirectories(packagesDirectoryPath).Select(Path.GetFileName)
                        .FirstOrDefault(d => d.StartsWith("DotVVM." + reference.Version));
                    if (directoryName != null)
                    {
                        filePath = Path.Combine(packagesDirectoryPath, directoryName, "tools", "DotVVM.Compiler.exe");
                        if (File.Exists(filePath))
                        {
                            return new CompilerStartInfo
                            {
                                CompilerPath = filePath,
                            };
                        }
                    }
                }
            }

            // Reached when no reference produced an existing compiler file.
            return null;
        }
    }
}
