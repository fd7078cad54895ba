/*
 * Tests the profiler's timing output. The ProfilerFolders fixture is created once for the class.
 * It points the settings folders at a fresh temp folder and makes a "cwd" folder inside it. xUnit
 * builds a new ProfilerTests for each test, so every test starts in that folder with the profiler
 * switched on, and Dispose restores the earlier folder afterwards. The tests cover four things:
 * nested steps written to the performance log, steps started on parallel tasks, the off switch,
 * and short steps being hidden.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Telemetry.Tests
{
    /// <summary>
    /// The profiler reads its switch from the user's settings, and writes to a fixed Windows path
    /// which is a plain file name in the current folder under Mono. The settings folders (through
    /// the XDG variables Mono reads) and the current folder point into a temp folder.
    /// </summary>
    public class ProfilerFolders : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each fixture gets its own folder
        /// and runs never share logs or settings.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "profiler-tests-" + Guid.NewGuid().ToString("N"));

        public ProfilerFolders()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            // The variables are set first and then checked to take effect. If ApplicationData did
            // not move under Root, the tests would write into the real profile, so the fixture
            // fails here instead.
            Assert.StartsWith(Root, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            // The test constructor makes this folder the current directory, and that fails if the
            // folder does not exist yet.
            Directory.CreateDirectory(Path.Combine(Root, "cwd"));
        }

        public void Dispose()
        {
            // The recursive delete also removes any performance log a failed test left in "cwd".
            Directory.Delete(Root, true);
        }
    }

    public class ProfilerTests : IClassFixture<ProfilerFolders>, IDisposable
    {
        private readonly string root;
        /// <summary>
        /// This is read in the field initializer, before the constructor changes the current
        /// directory, so Dispose can put the original back.
        /// </summary>
        private readonly string previousDirectory = Environment.CurrentDirectory;

        public ProfilerTests(ProfilerFolders folders)
        {
            root = folders.Root;
            // The log is written to the current folder, so the first test looks for it under
            // root/cwd.
            Environment.CurrentDirectory = Path.Combine(root, "cwd");
            // This runs before every test because each test gets a new instance. The off-switch
            // test therefore has to turn the profiler back on by itself.
            SetProfiler(true);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
        }

        private static void SetProfiler(bool enabled)
        {
            // Both flags on the persistent diagnostics settings are set together, either both on
            // or both off.
            var diagnostics = EnvironmentConfiguration.Instance.GetPersistent().Diagnostics;
            diagnostics.EnableInternalDiagnostics = enabled;
            diagnostics.EnableInternalProfiler = enabled;
        }

        [Fact]
        public void NestedTimingsAreAppendedToPerformanceLog()
        {
            // The outer step is closed by using. The inner step goes through the delegate
            // overload, which times the action while the outer step is still open.
            using (Profiler.Track("LoadConfiguration", "Provider.cs"))
            {
                Thread.Sleep(20);
                Profiler.Track(() => Thread.Sleep(10), "RunCompiler", "Compiler.cs");
            }

            // After saving, GetOutput returns "" (checked below), so saving takes the buffered
            // output.
            Profiler.DefaultInstance.SaveOutput();

            // Single() requires exactly one log in the folder. The file is deleted at the end so a
            // later save does not add a second one.
            var log = Directory.GetFiles(Path.Combine(root, "cwd"), "*performance_log.*.txt").Single();
            var lines = File.ReadAllLines(log);
            var outer = lines.Single(l => l.Contains("| LoadConfiguration"));
            // The four extra spaces after "|" put RunCompiler one level under LoadConfiguration.
            var inner = lines.Single(l => l.Contains("|     RunCompiler"));
            Assert.Contains(" ms |", outer);
            Assert.Contains("(Provider.cs)", outer);
            Assert.True(Array.IndexOf(lines, outer) < Array.IndexOf(lines, inner));
            Assert.Equal("", Profiler.DefaultInstance.GetOutput());
            File.Delete(log);
        }

        [Fact]
        public void ParallelFlowsNestTheirStepsUnderTheStepThatStartedThem()
        {
            // The cast works only because the profiler is on. When it is off, Track returns the
            // shared dummy step.
            using (var parent = (ProfilerStep)Profiler.Track("Parent", "File.cs"))
            {
                // The two events keep First's step open while Second starts and ends on another
                // task, so the two steps overlap in time.
                var firstOpen = new ManualResetEventSlim();
                var release = new ManualResetEventSlim();
                var first = Task.Run(() =>
                {
                    using (Profiler.Track("First", "File.cs"))
                    {
                        firstOpen.Set();
                        release.Wait();
                    }
                });
                firstOpen.Wait();
                Task.Run(() => Profiler.Track("Second", "File.cs").Dispose()).Wait();
                release.Set();
                first.Wait();

                // Second ends before First, so the names are sorted. That way the check is about
                // where the steps sit, not the order they finished in.
                Assert.Equal(new[] { "First", "Second" }, parent.GetInnerSteps().Select(s => s.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void NothingIsRecordedWhenProfilerIsOff()
        {
            // The finally block switches the profiler back on, because the other tests in this
            // instance's class expect it on.
            SetProfiler(false);
            try
            {
                var step = Profiler.Track("Switched off", "File.cs");
                Thread.Sleep(10);
                step.Dispose();

                // When the profiler is off, Track hands back the one shared dummy step, and
                // nothing reaches the output.
                Assert.Same(DummyProfilerStep.Instance, step);
                Assert.DoesNotContain("Switched off", Profiler.DefaultInstance.GetOutput());
            }
            finally
            {
                SetProfiler(true);
            }
        }

        [Fact]
        public void ShortStepsAreHiddenUnlessTheyCarryNotes()
        {
            Profiler.Track("Warm-up", "File.cs").Dispose();
            // "Quick step" does no work, so it is short and is hidden from the output.
            Profiler.Track("Quick step", "File.cs").Dispose();
            // Note records a step that carries a note. It is shown even though it is short, and
            // the note is printed after "Notes: ".
            Profiler.Note("cache cleared", "Noted step", "File.cs");

            var output = Profiler.DefaultInstance.GetOutput();

            Assert.DoesNotContain("Quick step", output);
            Assert.Contains("Noted step", output);
            Assert.Contains("Notes: cache cleared", output);
        }
    }
}
