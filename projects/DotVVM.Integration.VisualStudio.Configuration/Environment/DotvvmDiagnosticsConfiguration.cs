/*
 * Diagnostics switches in which the profiler reports enabled only while internal diagnostics are
 * also on, though the profiler's own setting is kept separately.
 */
namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{
    public class DotvvmDiagnosticsConfiguration
    {
        bool enableInternalProfiler;

        public bool EnableInternalDiagnostics { get; set; }

        public bool EnableInternalProfiler
        {
            get => enableInternalProfiler && EnableInternalDiagnostics;
            set => enableInternalProfiler = value;
        }
    }
}
