using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.ExampleHost;
using Newtonsoft.Json;
using WebApiServer;
using Xunit;

// One host, one profile folder and one licence server for all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>
    /// The example host over a copy of the sample web project, run on one thread that plays Visual Studio's UI thread.
    /// The user profile is a temp folder and the extension's API address (its configuration file) points at the web API
    /// stand-in on 127.0.0.1, which refuses every sign-in and licence.
    /// </summary>
    public static class Host
    {
        private static readonly BlockingCollection<Action> UiQueue = new BlockingCollection<Action>();
        private static VisualStudioHost instance;

        public static string Root { get; }
        public static string ProjectDirectory { get; }
        public static WebApiStandIn LicenseServer { get; }
        private static readonly System.Net.Sockets.TcpListener TestingServerLock;

        static Host()
        {
            // The package's start opens its UI-testing server on a fixed port.
            TestingServerLock = TestingServerPort.Lock();
            Root = Path.Combine(Path.GetTempPath(), "DotVVM.Integration.VisualStudio.Tests");
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "data"));
            if (!Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).StartsWith(Root, StringComparison.Ordinal))
                throw new InvalidOperationException("The user profile could not be redirected to a temp folder.");

            var versionFile = Path.Combine(Root, "version.json");
            Directory.CreateDirectory(Root);
            File.WriteAllText(versionFile, "{\"Version\":\"4.0.603.0\"}");
            // The marketing tips come from a file a test writes (no content while it is missing).
            LicenseServer = new WebApiStandIn(versionFile, tipsFile: Path.Combine(Root, "tips.json")).Start();
            var paths = new DotvvmExtensionEnvironmentPaths(new EnvironmentFolderPathsProvider());
            var config = DotvvmTemporaryEnvironmentConfiguration.GetDefaultConfiguration();
            config.ProductionDomain = LicenseServer.BaseAddress;
            Directory.CreateDirectory(Path.GetDirectoryName(paths.TempConfigurationPath));
            File.WriteAllText(paths.TempConfigurationPath, JsonConvert.SerializeObject(config));

            ProjectDirectory = Path.Combine(Root, "SampleWebApp");
            CopyDirectory(Path.Combine(FindRepoRoot(), "examples", "SampleWebApp"), ProjectDirectory);

            var ui = new Thread(() => { foreach (var work in UiQueue.GetConsumingEnumerable()) work(); }) { IsBackground = true, Name = "UI" };
            ui.Start();
        }

        /// <summary>The host, started on the UI thread on first use.</summary>
        public static VisualStudioHost Get()
        {
            if (instance == null)
            {
                instance = Thread.CurrentThread.Name == "UI"
                    ? Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.Run(VisualStudioHost.StartAsync)
                    : Run(VisualStudioHost.StartAsync);
            }
            return instance;
        }

        public static Jobs Jobs => new Jobs(Get());

        /// <summary>Runs the work on the UI thread inside the host's main-thread loop, with a time limit.</summary>
        public static T Run<T>(Func<Task<T>> work)
        {
            var done = new TaskCompletionSource<T>();
            UiQueue.Add(() =>
            {
                try { done.SetResult(VisualStudioHost.RunOnMainThread(work)); }
                catch (Exception e) { done.SetException(e); }
            });
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(120)), "the host did not finish in time");
            return done.Task.Result;
        }

        public static T Run<T>(Func<T> work) => Run(() => Task.FromResult(work()));

        /// <summary>The sample project, once a file of it is opened.</summary>
        public static WebProject Project { get; private set; }

        /// <summary>Opens a file of the sample project as the active document (the project is loaded into the workspace once).</summary>
        public static OpenDocument Open(string relativePath) => Run(() =>
        {
            var host = Get();
            if (Project == null)
                Project = WebProject.Open(host, ProjectDirectory);
            return host.OpenFile(Path.Combine(ProjectDirectory, relativePath));
        });

        /// <summary>Writes a file of a project the test makes, creating its folders.</summary>
        public static void WriteFile(string directory, string relativePath, string text)
        {
            var path = Path.Combine(directory, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static string FindRepoRoot()
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            while (directory != null && !File.Exists(Path.Combine(directory, "Directory.Build.props")))
                directory = Path.GetDirectoryName(directory);
            return directory ?? throw new InvalidOperationException("The repository root was not found.");
        }

        private static void CopyDirectory(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }
}
