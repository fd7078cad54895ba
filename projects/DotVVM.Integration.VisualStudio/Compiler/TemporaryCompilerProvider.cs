/*
 * Builds a throwaway copy of the DotVVM compiler for one project in a folder of its own.
 * CreateTemporaryCompilerAsync first asks storage for a fresh folder and copies the resolved
 * compiler into it under the same file name. Then, for .NET Framework projects only, it writes an
 * app config with the project's binding redirects next to the copy. The paths are handed to a
 * TemporaryCompiler whose Dispose removes them, so cleanup is the caller's job.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.BindingRedirects;
using DotVVM.Integration.VisualStudio.IO;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.Compiler
{
    [Export(typeof(ITemporaryCompilerProvider))]
    public class TemporaryCompilerProvider : ITemporaryCompilerProvider
    {
        private readonly IDotvvmCompilerPathResolver compilerPathResolver;
        private readonly ICompilerBindingRedirectsCreator bindingRedirectsCreator;
        private readonly IFileSystemAccess fileSystemAccess;
        private readonly IFileStreamManager fileStreamManager;
        private readonly ITemporaryStorageProvider temporaryStorageProvider;
        private readonly ICompilerLogger compilerLogger;

        [ImportingConstructor]
        public TemporaryCompilerProvider(
            IDotvvmCompilerPathResolver compilerPathResolver,
            IFileSystemAccess fileSystemAccess,
            ICompilerBindingRedirectsCreator bindingRedirectsCreator,
            ITemporaryStorageProvider temporaryStorageProvider,
            IFileStreamManager fileStreamManager,
            ICompilerLogger compilerLogger
        )
        {
            this.compilerPathResolver = compilerPathResolver;
            this.fileSystemAccess = fileSystemAccess;
            this.bindingRedirectsCreator = bindingRedirectsCreator;
            this.temporaryStorageProvider = temporaryStorageProvider;
            this.fileStreamManager = fileStreamManager;
            this.compilerLogger = compilerLogger;
        }

        public async Task<TemporaryCompiler> CreateTemporaryCompilerAsync(ProjectInfo project)
        {
            // Order matters: the config path is derived from the copy's path, and the copy needs
            // the folder to exist first.
            var temporaryCompilerFolder = CreateTemporaryFolder();
            compilerLogger.LogDebug("Creating temporary compiler for project " + project.Name + " in folder " + temporaryCompilerFolder + ".");
            var temporaryCompilerPath = await CreateOriginalCompilerCopyAsync(project, temporaryCompilerFolder);
            var appConfigPath = await CreateTemporaryAppConfigAsync(project, temporaryCompilerPath);
            // AppConfigLocation is set even when no config file was written.
            return new TemporaryCompiler( fileSystemAccess){ AppConfigLocation = appConfigPath, CompilerPath = temporaryCompilerPath, FolderParth = temporaryCompilerFolder
            };
        }

        /// <summary>
        /// Keeps the original file name, e.g. a compiler at C:\tools\Compiler.exe becomes &lt;temp
        /// folder&gt;\Compiler.exe; only that one file is copied.
        /// </summary>
        private async Task<string> CreateOriginalCompilerCopyAsync(ProjectInfo project, string temporaryCompilerFolder)
        {
            var compilerStartInfo = await compilerPathResolver.GetCompilerPathAsync(project);
            var destinationPath = Path.Combine(temporaryCompilerFolder, GetCompilerFileName(compilerStartInfo));

            fileSystemAccess.Copy(compilerStartInfo.CompilerPath, destinationPath);

            return destinationPath;
        }

        private async Task<string> CreateTemporaryAppConfigAsync(ProjectInfo project, string compilerPath)
        {
            // Appending ".config" to the executable path, e.g. Compiler.exe.config, gives the name
            // the .NET Framework runtime reads as that executable's configuration file.
            var appConfigPath = compilerPath + ".config";

            // .NET Core projects get no file, but the path is still returned.
            if (!project.IsDotNetCore)
            {
                var applicationSettings = await CreateApplicationSettingsAsync(project);
                StoreAppConfig(appConfigPath, applicationSettings);
            }
            return appConfigPath;
        }

        /// <summary>
        /// The writer comes from the file stream manager and is disposed by the using block once
        /// serialization ends.
        /// </summary>
        private void StoreAppConfig(string appConfigPath, AppConfigConfiguration applicationSettings)
        {
            using (var fileStreamWriter = fileStreamManager.OpenFileStreamWriter(appConfigPath)) 
            {
                var serializer = new XmlSerializer(typeof(AppConfigConfiguration));
                serializer.Serialize(fileStreamWriter, applicationSettings);
            }
        }

        /// <summary>
        /// Takes only the file-name part of the resolved path; FileInfo does not require the file
        /// to exist.
        /// </summary>
        private string GetCompilerFileName(CompilerStartInfo originalCompilerPath)
        {
            var compilerFileInfo = new FileInfo(originalCompilerPath.CompilerPath);
            return compilerFileInfo.Name;
        }

        private string CreateTemporaryFolder()
        {
           return temporaryStorageProvider.CreateTemporaryFolder();
        }

        /// <summary>
        /// Wraps the project's dependent assemblies in configuration/runtime/assemblyBinding. A
        /// null list ends creation with a bare Exception instead of writing a config with no
        /// redirects.
        /// </summary>
        private async Task<AppConfigConfiguration> CreateApplicationSettingsAsync(ProjectInfo project)
        {

            var dependentAssemblies =
                await bindingRedirectsCreator?.GetOrCreateDependentAssembliesAsync(project);

            var settings = new AppConfigConfiguration
            {
                Runtime = new Runtime()
                {
                    AssemblyBinding = new AssemblyBinding()
                    {
                        DependentAssemblies = dependentAssemblies?.ToList() ?? throw new Exception()
                    }
                }
            };

            return settings;
        }
    }
}
