/*
 * Reads DotVVM configuration JSON from a temporary file in the project directory. The Order
 * attribute places this provider after the compiler-based one. Each GetConfiguration call asks the
 * file-change service to track that path, and its callback raises Changed with the project's
 * unique name. DotvvmConfigurationProvider uses that signal to invalidate its caches.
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
    // runs after JSON configuration provider
    [Name("SerializedConfigJsonProvider")]
    [Order(After = "DotvvmCompilerConfigJsonProvider")]
    [Export(typeof(IConfigurationJsonProvider))]
    public class SerializedConfigJsonProvider : IConfigurationJsonProvider
    {
        private readonly FileChangedEventService fileChangedService;

        [ImportingConstructor]
        public SerializedConfigJsonProvider(FileChangedEventService fileChangedService)
        {
            this.fileChangedService = fileChangedService;
        }

        public event Action<string> Changed;

        public JObject GetConfiguration(ProjectInfo project)
        {
            var dir = project.ProjectDirectory;
            // A project without a directory has no file to read, so it yields null, and later
            // providers or earlier snapshots are used instead.
            if (dir == null) return null;
            var path = Path.Combine(dir, "dotvvm_serialized_config.json.tmp");
            string uname = project.UniqueName;
            // Tracking is requested before the existence check, so it is asked for even while the
            // file does not exist yet.
            fileChangedService.TrackFile(path, () =>
            {
                // The captured uname is raised instead of the project object, and it matches the
                // cache key used by DotvvmConfigurationProvider.
                this.Changed.Invoke(uname);
            });
            if (File.Exists(path))
            {
                var json = File.ReadAllText(path);
                // JObject.Parse throws on malformed JSON or on a top-level value that is not an
                // object, and the exception goes to the caller.
                return JObject.Parse(json);
            }
            return null;
        }
    }
}
