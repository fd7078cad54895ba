/*
 * Contracts for timing code as a tree: IProfiler opens a step, and each IProfilerStep is a
 * disposable node that can open child steps, carry notes, pause its timer and list its children,
 * with disposal ending its timing.
 */
using System;
using System.Collections.Concurrent;

namespace DotVVM.Integration.VisualStudio.Telemetry.Profiling
{
    public interface IProfiler
    {
        IProfilerStep Step(string name, string file, bool paused = false, string note = null);
    }

    public interface IProfilerStep : IDisposable
    {
        DateTime Created { get; }
        DateTime CreatedUtc { get; }
        long ElapsedMilliseconds { get; }
        string File { get; }
        string Name { get; }
        DateTime Stopped { get; }
        DateTime StoppedUtc { get; }

        ConcurrentBag<ProfilerStep> GetInnerSteps();
        void Note(string note);
        void Pause();
        IProfilerStep Step(string name, string file, bool paused = false, string note = null);
        void Unpause();
    }
}
