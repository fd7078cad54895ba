// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.IO;

namespace DotVVM.Framework.Diagnostics
{
    /// <summary>Where the diagnostics server listens; written as JSON to <see cref="DiagnosticsFilePath"/>.</summary>
    public class DiagnosticsServerConfiguration
    {
        public static string DiagnosticsFilePath => Path.Combine(Path.GetTempPath(), "DotVVM", "diagnostics_configuration.json");

        public string HostName { get; set; }

        public int Port { get; set; }
    }
}
