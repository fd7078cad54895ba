/*
 * Builds a tree of timed steps for each async flow and renders it as an indented text report.
 * Unless the persisted diagnostics setting turns profiling off, each Step call nests the new step
 * under the last open step in the flow's AsyncLocal list, or makes it a root held in innerSteps.
 * Disposing a step removes it from that list again. The Track overloads wrap a delegate in a step,
 * and RenderSteps walks the roots depth-first.
 */
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Telemetry.Profiling
{
	public class Profiler : IProfiler, IDisposable
	{
		private static readonly TelemetryClient client;

		/// <summary>
		/// Open steps of the current async flow, innermost last; a child flow inherits the
		/// reference, and assigning Value there leaves the parent's list unchanged.
		/// </summary>
		internal static AsyncLocal<List<ProfilerStep>> queue;

		private ConcurrentBag<ProfilerStep> innerSteps = new ConcurrentBag<ProfilerStep>();

		public static readonly Profiler DefaultInstance;

		static Profiler()
		{
			DefaultInstance = new Profiler();
			queue = new AsyncLocal<List<ProfilerStep>>();
		}

		public static IProfilerStep Track([CallerMemberName] string name = "", [CallerFilePath] string file = "", bool paused = false, string note = null)
		{
			return DefaultInstance.Step(name, file, paused, note);
		}

		public static T Track<T>(Func<T> func, [CallerMemberName] string name = "", [CallerFilePath] string file = "", bool paused = false, string note = null)
		{
			using (Track(name, file, paused, note))
			{
				return func();
			}
		}

		public static async Task<T> TrackAsync<T>(Func<Task<T>> func, [CallerMemberName] string name = "", [CallerFilePath] string file = "", bool paused = false, string note = null)
		{
			using (Track(name, file, paused, note))
			{
				return await func();
			}
		}

		public static void Track(Action func, [CallerMemberName] string name = "", [CallerFilePath] string file = "", bool paused = false, string note = null)
		{
			using (Track(name, file, paused, note))
			{
				func();
			}
		}

		internal static void Report(ProfilerStep profilerStep)
		{
		}

		public IProfilerStep Step([CallerMemberName] string name = "", [CallerFilePath] string file = null, bool paused = false, string note = null)
		{
			// With profiling off, the shared no-op step is returned and no state is touched.
			if (!EnvironmentConfiguration.Instance.GetPersistent().Diagnostics.EnableInternalProfiler)
			{
				return DummyProfilerStep.Instance;
			}
			// Each step works on its own copy so parallel child flows never share one list.
			queue.Value = queue.Value == null ? new List<ProfilerStep>() : new List<ProfilerStep>(queue.Value);
			ProfilerStep profilerStepInternal;
			// The last entry is the innermost step still open in this flow; with none open, the
			// new step becomes a root of this profiler.
			ProfilerStep obj = queue.Value.LastOrDefault();
			if (obj != null)
			{
				profilerStepInternal = obj.StepInternal(name, file, paused);
			}
			else
			{
				profilerStepInternal = new ProfilerStep(name, file, paused);
				innerSteps.Add(profilerStepInternal);
			}
			queue.Value.Add(profilerStepInternal);
			profilerStepInternal.Note(note);
			return profilerStepInternal;
		}

		public void RenderSteps(Action<string> writter)
		{
			foreach (ProfilerStep innerStep in innerSteps)
			{
				RenderStep(writter, 0, innerStep);
			}
		}

		public string GetOutput()
		{
			StringBuilder sb = new StringBuilder();
			Action<string> writter = delegate (string s)
			{
				sb.AppendLine(s);
			};
			RenderSteps(writter);
			return sb.ToString();
		}

		public void SaveOutput()
		{
			string filename = $"{DateTime.Now:yyyyMMdd_hhmm}";
			System.IO.File.AppendAllText("c:\\tmp\\vslog\\performance_log." + filename + ".txt", GetOutput(), Encoding.UTF8);
			innerSteps = new ConcurrentBag<ProfilerStep>();
			queue = new AsyncLocal<List<ProfilerStep>>();
		}

		private void RenderStep(Action<string> writter, int indent, ProfilerStep step)
		{
			int indentSize = 4;
			int minElapsedTimeTreshold = 3;
			// Steps under 3 ms without notes are left out together with their whole subtree: a 2
			// ms step is skipped, while a 3 ms one, or a 0 ms step carrying a note, is written.
			if (!(step.ElapsedMilliseconds < minElapsedTimeTreshold) || step.Notes.Count != 0)
			{
				// Elapsed time is padded to 15 characters, then the name is indented four spaces
				// per level (depth 2 gets 8) and left-aligned in 100 columns before the file path.
				writter($"{$"{step.ElapsedMilliseconds:N} ms".PadLeft(15)} | {"".PadLeft(indent * indentSize) + step.Name,-100}  ({step.File})");
				if (step.Notes.Count > 0)
				{
					writter("".PadLeft(indent * indentSize) + "Notes: " + string.Join("\r\n", step.Notes.ToList()));
				}
				foreach (ProfilerStep innerStep in step.GetInnerSteps())
				{
					RenderStep(writter, indent + 1, innerStep);
				}
			}
		}

		public ProfilerStep GetLastStep()
		{
			return innerSteps.Last();
		}

		public void Dispose()
		{
			// Disposing each root also disposes its children, stopping every timer in the tree.
			innerSteps.ToList().ForEach(delegate (ProfilerStep s)
			{
				s.Dispose();
			});
		}

		public static void Note(string note, [CallerMemberName] string name = "", [CallerFilePath] string file = "", bool paused = false)
		{
			// Opens and at once closes a step, leaving a near-zero-length entry whose note still
			// puts it in the report.
			Track(name, file, paused, note).Dispose();
		}
	}
}
