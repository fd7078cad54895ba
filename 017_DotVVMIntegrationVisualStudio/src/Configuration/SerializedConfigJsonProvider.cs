/*
 * Supplies configuration JSON from a temporary file in the project's folder and is ordered after
 * the compiler-based provider. Each GetConfiguration call registers a watch on that file, so later
 * edits raise Changed with the project's unique name. A project without a path, or a file that
 * does not exist yet, yields null.
 */
using System.ComponentModel.Composition;
using System.IO;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Utilities;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export(typeof(IConfigurationJsonProvider))]
    [Name("SerializedConfigJsonProvider")]
    [Order(After = "DotvvmCompilerConfigJsonProvider")]
    public class SerializedConfigJsonProvider : IConfigurationJsonProvider
    {
        private readonly FileChangedEventService fileChangedService;

        [ImportingConstructor]
        public SerializedConfigJsonProvider(FileChangedEventService fileChangedService)
        {
            this.fileChangedService = fileChangedService;
        }

        public event System.Action<string> Changed;

        public JObject GetConfiguration(ProjectInfo project)
        {
            var projectPath = project.FullPath;
            if (projectPath == null) return null;

            var tempFileName = Path.Combine(projectPath, "dotvvm_serialized_config.json.tmp");
            var projectName = project.UniqueName;
            // Tracking is registered before the existence check, so a file created later still
            // raises Changed for this project.
            fileChangedService.TrackFile(tempFileName, () => Changed(projectName));

            if (File.Exists(tempFileName))
            {
                var serializedConfig = File.ReadAllText(tempFileName);
                // The whole file is parsed as one JSON object, and malformed content throws out of
                // JObject.Parse to the caller.
                return JObject.Parse(serializedConfig);
            }
            else return null;
        }
    }
}
