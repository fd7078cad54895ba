/*
 * Supplies DotVVM configuration JSON by reading dotvvm_serialized_config.json.tmp from a project's
 * folder. Its Order attribute ranks it after the compiler-based provider, so on a fresh lookup it
 * is asked only when that provider returns no JSON. Each lookup also starts tracking the file, and
 * a change raises Changed with the project's unique name.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Utilities;
using Newtonsoft.Json.Linq;


namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Name("SerializedConfigJsonProvider")]
    [Order(After = "DotvvmCompilerConfigJsonProvider")]
    [Export(typeof(IConfigurationJsonProvider))]
    public class SerializedConfigJsonProvider : IConfigurationJsonProvider
    {
        [Import]
        private FileChangedEventService fileChangedService;
        private IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public SerializedConfigJsonProvider(IProjectSystemService projectSystemServ)
        {
            this.projectSystemService = projectSystemServ;
        }

        public event Action<string> Changed;
        public JObject GetConfiguration(ProjectInfo project)
        {
            var dir = project.FullPath;
            // A project without a folder path yields no configuration and no file tracking.
            if (dir == null) return null; 
            var path = Path.Combine(dir, "dotvvm_serialized_config.json.tmp");

            var uname = project.UniqueName;
            // Registered on every call. The name is copied into uname so the callback reports the
            // project it was created for.
            fileChangedService.TrackFile(path, () =>
            {
                Changed(uname);
            });

            if (File.Exists(path))
            {
                // A missing file returns null, while a malformed file makes JObject.Parse throw to
                // the caller.
                return JObject.Parse(File.ReadAllText(path));
            }
            return null;
        }
    }
}
