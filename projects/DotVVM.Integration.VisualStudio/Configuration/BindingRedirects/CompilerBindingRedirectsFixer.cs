/*
 * Writes binding redirects for a .NET Framework project into an "app.config" file in the folder of
 * the resolved compiler itself, not a temporary copy. FixCompilerBindingRedirectsAsync skips .NET
 * Core projects and gets the project's dependent assemblies. It then resolves the compiler's
 * folder and stops if that is null. Otherwise it serializes a configuration containing only the
 * runtime redirect section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DotVVM.Integration.VisualStudio.IO;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.Configuration.BindingRedirects
{
    [Export(typeof(ICompilerBindingRedirectsFixer))]
    // ReSharper disable once UnusedMember.Global
    internal class CompilerBindingRedirectsFixer : ICompilerBindingRedirectsFixer
    {
        private readonly ICompilerBindingRedirectsCreator creator;
        private readonly IDotvvmCompilerPathResolver pathResolver;
        private readonly IFileSystemAccess fileSystemAccess;
        private readonly IFileStreamManager fileStreamManager;

        [ImportingConstructor]
        public CompilerBindingRedirectsFixer(
            ICompilerBindingRedirectsCreator creator,
            IDotvvmCompilerPathResolver pathResolver,
            IFileSystemAccess fileSystemAccess,
            IFileStreamManager fileStreamManager
            )
        {
            this.creator = creator;
            this.pathResolver = pathResolver;
            this.fileSystemAccess = fileSystemAccess;
            this.fileStreamManager = fileStreamManager;
        }

        public async Task FixCompilerBindingRedirectsAsync(ProjectInfo project)
        {
            if (project.IsDotNetCore)
            {
                return;
            }

            // Assemblies are fetched before the folder check, so this lookup runs even when
            // nothing ends up being written.
            var dependentAssemblies = await creator.GetOrCreateDependentAssembliesAsync(project);
            var compilerFolders = await GetCompilerFolderPathAsync(project);
            if (compilerFolders == null)
            {
                return;
            }

            var appConfig = CreateAppConfig(dependentAssemblies);
            StoreAppConfig(compilerFolders, appConfig);
        }
        
        /// <summary>
        /// Unlike the temporary compiler, the file name here is always "app.config", not the
        /// executable name plus ".config".
        /// </summary>
        private void StoreAppConfig(string compilerPath, AppConfigConfiguration appConfig)
        {
            var configPath = Path.Combine(compilerPath, "app.config");

            var serializer = new XmlSerializer(typeof(AppConfigConfiguration));
            using (var fileStreamWriter = fileStreamManager.OpenFileStreamWriter(configPath))
            {
                serializer.Serialize(fileStreamWriter, appConfig);
            }            
        }

        /// <summary>
        /// Materializes the sequence once into the list that the serializer writes as repeated
        /// dependentAssembly elements.
        /// </summary>
        private AppConfigConfiguration CreateAppConfig(IEnumerable<DependentAssembly> dependentAssemblies)
        {
            var dependentAssembliesList = dependentAssemblies.ToList();
            return new AppConfigConfiguration()
            {
                Runtime = new Runtime()
                {
                    AssemblyBinding = new AssemblyBinding()
                    {
                        DependentAssemblies = dependentAssembliesList
                    }
                }
            };
        }

        /// <summary>
        /// Returns whatever the file system access reports as the directory enclosing the compiler
        /// file; a null result makes the caller write nothing.
        /// </summary>
        private async Task<string> GetCompilerFolderPathAsync(ProjectInfo project)
        {
            var compilerPathInformation = await pathResolver.GetCompilerPathAsync(project);
            var compilerPath = compilerPathInformation.CompilerPath;
            var compilerFolderPath = fileSystemAccess.GetEnclosingDirectoryPath(compilerPath);            
            return compilerFolderPath;
        }
    }
}
