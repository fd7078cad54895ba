/*
 * Finds a project's Web.config and reads it with XmlSerializer into an AppConfigConfiguration.
 * LoadConfiguration asks FindWebConfigLocation for a path, throws if no file was found, and then
 * deserializes the file through a reader from the injected stream manager. The class is exported
 * through MEF as IAppConfigLoader, and its importing constructor receives both file dependencies.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Serialization;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.Configuration.BindingRedirects;
using DotVVM.Integration.VisualStudio.IO;

namespace DotVVM.Integration.VisualStudio.VSShared.Configuration.BindingRedirects
{
    [Export(typeof(IAppConfigLoader))]
    class AppConfigLoader : IAppConfigLoader
    {
        private readonly IFileStreamManager fileStreamManager;
        private readonly IFileSystemAccess fileSystemAccess;

        [ImportingConstructor]
        public AppConfigLoader(IFileStreamManager fileStreamManager, IFileSystemAccess fileSystemAccess)
        {
            this.fileStreamManager = fileStreamManager;
            this.fileSystemAccess = fileSystemAccess;
        }

        public AppConfigConfiguration LoadConfiguration(ProjectInfo projectInfo)
        {
            var path = FindWebConfigLocation(projectInfo);
            // A null or blank path means no matching file, so the load stops here instead of
            // handing an empty path to the stream manager.
            if (String.IsNullOrWhiteSpace(path)) throw new Exception($"Project '{projectInfo.FullName}' does not contain web.config file.");

            return LoadConfigurationFromFile(path);
        }

        private string FindWebConfigLocation(ProjectInfo projectInfo)
        {
            var projectDirectory = fileSystemAccess.GetEnclosingDirectoryPath(projectInfo.ProjectDirectory);
            // The name test uses ==, an ordinal and case-sensitive comparison, so only a file
            // named exactly "Web.config" matches and "web.config" does not.
            var webConfigFile = fileSystemAccess.GetFilesInDirectory(projectDirectory).FirstOrDefault(f => f.Name == "Web.config");
            if (webConfigFile != null)
            {
                return webConfigFile.FullName;
            }

            return null;
        }

        private AppConfigConfiguration LoadConfigurationFromFile(string path)
        {
            var serializer = new XmlSerializer(typeof(AppConfigConfiguration));
            // The using block disposes the reader after deserialization, and also when Deserialize
            // throws.
            using (var reader = fileStreamManager.OpenFileStreamReader(path))
            {
                return (AppConfigConfiguration)serializer.Deserialize(reader);
            }
        }
    }
}
