/*
 * Timed node in the profiling tree: a stopwatch measures running time, notes and child steps are
 * kept in concurrent bags, and start and stop moments are stored in local and UTC time. Step
 * attaches a new child to the innermost open step of the current async flow and adds it to that
 * flow's list. Dispose closes children first, then this step, and takes it off the list.
 */
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.Telemetry.Profiling
{
	public class ProfilerStep : IDisposable, IProfiler, IProfilerStep
	{
		internal ConcurrentBag<string> Notes { get; } = new ConcurrentBag<string>();


		private Stopwatch watch;

		private ConcurrentBag<ProfilerStep> innerSteps = new ConcurrentBag<ProfilerStep>();
		public string Name { get; }

		public string File { get; private set; }

		public DateTime CreatedUtc { get; }
		public DateTime Created { get; }

		public DateTime StoppedUtc { get; private set; }
		public DateTime Stopped { get; private set; }

		public ProfilerStep(string name, string file, bool paused)
		{
			Name = name;
			File = file;

			watch = new Stopwatch();
			// A step created paused shows zero elapsed time until Unpause starts the stopwatch.
			if (!paused)
			{
				watch.Start();
			}
			CreatedUtc = DateTime.UtcNow;
			Created = DateTime.Now;
		}

		public void Dispose()
		{
			// Children are stopped first, so their timings end no later than the parent's.
			innerSteps.ToList().ForEach(delegate (ProfilerStep s)
			{
				s.Dispose();
			});
			watch.Stop();
			Stopped = DateTime.Now;
			StoppedUtc = DateTime.UtcNow;
			// Taking the step off the flow's list makes later Step calls in this flow attach to
			// the step that was open before it.
			if (Profiler.queue.Value != null && Profiler.queue.Value.Contains(this))
			{
				Profiler.queue.Value.Remove(this);
			}
			Profiler.Report(this);
		}

		public long ElapsedMilliseconds => watch.ElapsedMilliseconds;

		public IProfilerStep Step(string name, string file, bool paused = false, string note = null)
		{
			// Each step works on its own copy so parallel child flows never share one list.
			Profiler.queue.Value = Profiler.queue.Value == null ? new List<ProfilerStep>() : new List<ProfilerStep>(Profiler.queue.Value);
			ProfilerStep profilerStepInternal;
			ProfilerStep obj = Profiler.queue.Value.LastOrDefault();
			if (obj != null)
			{
				profilerStepInternal = obj.StepInternal(name, file, paused);
			}
			else
			{
				// With no open step in the flow, this step itself becomes the parent.
				profilerStepInternal = StepInternal(name, file, paused);
			}
			Profiler.queue.Value.Add(profilerStepInternal);
			profilerStepInternal.Note(note);
			return profilerStepInternal;
		}

		public void Note(string note)
		{
			// Null, empty or whitespace notes are dropped.
			if (!string.IsNullOrWhiteSpace(note))
			{
				Notes.Add(note);
			}
		}

		internal ProfilerStep StepInternal(string name, string file, bool paused)
		{
			ProfilerStep profilerStep = new ProfilerStep(name, file, paused);
			innerSteps.Add(profilerStep);
			return profilerStep;
		}

		public ConcurrentBag<ProfilerStep> GetInnerSteps()
		{
			return innerSteps;
		}

		public void Pause()
		{
			watch.Stop();
		}

		public void Unpause()
		{
			watch.Start();
		}
	}
}
