/*
 * No-op profiler step returned while internal profiling is switched off: it records nothing,
 * reports zero elapsed time and an empty name and file, and reads the clock afresh on each
 * timestamp access. Step returns the shared Instance, so nested tracking stays on this same
 * object.
 */
using System;
using System.Collections.Concurrent;

namespace DotVVM.Integration.VisualStudio.Telemetry.Profiling
{
    public class DummyProfilerStep : IProfilerStep
    {
        public static IProfilerStep Instance { get; internal set; } = new DummyProfilerStep();

        /// <summary>
        /// Returned by GetInnerSteps; nothing in this class adds to it.
        /// </summary>
        private ConcurrentBag<ProfilerStep> bag = new ConcurrentBag<ProfilerStep>();

        public DateTime Created => DateTime.Now;

        public DateTime CreatedUtc => DateTime.UtcNow;

        public long ElapsedMilliseconds => 0L;

        public string File => "";

        public string Name => "";

        public DateTime Stopped => DateTime.Now;

        public DateTime StoppedUtc => DateTime.UtcNow;

        public void Dispose()
        {
        }

        public ConcurrentBag<ProfilerStep> GetInnerSteps()
        {
            return bag;
        }

        public void Note(string note)
        {
        }

        public void Pause()
        {
        }

        public IProfilerStep Step(string name, string file, bool paused = false, string note = null)
        {
            return Instance;
        }

        public void Unpause()
        {
        }
    }
}
