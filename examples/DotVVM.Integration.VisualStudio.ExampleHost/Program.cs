// The example host's command line: starts the host, opens the web project folder and a file, runs one job and prints
// what the extension returned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.TemplateWizard;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    internal static class PackageGuidsOfViews
    {
        public static readonly Guid ContextMenu = new Guid("b7c1e2d4-3f5a-4b6c-8d9e-0a1b2c3d4e5f");
        public static readonly Guid DebugSnapshot = new Guid("9b529dc2-a902-4eea-9dce-9e348551aba6");
    }

    public static class Program
    {
        /// <summary>
        /// Printed to standard output when no job is given or when a job's arguments raise an
        /// ArgumentException; the lines are the jobs RunAsync accepts, with the arguments each one
        /// reads.
        /// </summary>
        private const string Usage = @"Usage: ExampleHost.exe <job> [arguments]
  classify  <project dir> <file>
  complete  <project dir> <file> <line> <column>
  type      <project dir> <file> <line> <column> <text or key>...   (keys: Enter, Tab, Backspace, Ctrl+Space, Ctrl+J)
  errors    <project dir> <file>
  quickinfo <project dir> <file> <line> <column>
  actions   <project dir> <file> <line> <column> [name]   (the light bulb's actions; with a name, invokes that one)
  format    <project dir> <file>
  switch    <project dir> <file>            (View Code: to the @viewModel class)
  designer  <project dir> <file.cs>         (View Designer: to the pages of the view model)
  rename    <project dir> <file.cs> <line> <column> <new name>   (a C# rename, with the markup lines it changed)
  definition <project dir> <file> <line> <column>   (Go To Definition)
  command   <project dir> <file> <line> <column> <name> [argument]   (an editor command by its name in the command
            table, e.g. OpenBrowser <url>, DebugSnapshot, or a standard one, e.g. F1Help, InsertSnippet)
  build     <project dir> <file> [<line> <column>]  (Build: the Error List and info bars, then completion there)
  menu      <command name>                  (a button of DotvvmPackage.vsct, e.g. BuyCommercial, ShowDocs)
  commands                                  (the command table's buttons and whether a handler set them up)
  icons     <project dir>                   (the project's items with the icons the project tree gives them)
  options   <page> [input=value ...]        (a Tools > Options page, e.g. Compiler or Proxy: shows it, sets the inputs,
            applies, and prints what a new page loads; needs a display: xvfb-run -a)
  wizard    <new project dir> [name]        (the new-project wizard, ASP.NET Core with the CRUD sample)
  composition                               (the parts the composition left out, and why)
  serve     [seconds]                       (UI testing: the package's testing server answers a test process until
                                             the seconds pass or the host is stopped)";

        /// <summary>
        /// Returns 1 when there are no arguments or an ArgumentException is raised. Returns 0 after
        /// the job's lines, the DotVVM Output pane lines and the toasts have been printed. Any
        /// other exception is not caught here and leaves Main.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine(Usage);
                return 1;
            }
            using (var webApi = UseLocalProfileAndWebApi())
            try
            {
                // Everything runs inside the main thread's joinable task, as in Visual Studio's UI thread.
                var lines = VisualStudioHost.RunOnMainThread(() => RunAsync(args));
                // The job's own lines come first, before the wait for background work, so they
                // appear even if that work is slow.
                foreach (var line in lines)
                    Console.WriteLine(line);
                // What the package started in the background (e.g. the marketing tip when a dothtml view opens) ends first.
                VisualStudioHost.LetBackgroundWorkEnd(TimeSpan.FromSeconds(10));
                // What the package wrote to its Output pane during the job, and the toasts it showed.
                var output = started?.Dte.OutputWindow.LinesOf("DotVVM") ?? new List<string>();
                // When the job was wizard, started stays null because no host is started, so the
                // fallback empty list prints nothing.
                if (output.Count > 0)
                    Console.WriteLine("Output (DotVVM):" + Environment.NewLine + "  " + string.Join(Environment.NewLine + "  ", output));
                // The same null fallback applies to the toasts: the wizard job prints none.
                foreach (var toast in started?.Toasts.Toasts ?? new Microsoft.VisualStudio.Shell.Internal.ToastNotifications.Toast[0])
                    Console.WriteLine("Toast: " + toast);
                return 0;
            }
            catch (ArgumentException e)
            {
                // The message goes to standard error and the usage text to standard output.
                Console.Error.WriteLine(e.Message);
                Console.WriteLine(Usage);
                return 1;
            }
        }

        /// <summary>
        /// RunAsync sets this as soon as the host has started, and Main reads it afterwards to
        /// collect the Output pane and the toasts. It stays null for the wizard job and when
        /// StartAsync fails.
        /// </summary>
        private static VisualStudioHost started;

        /// <summary>
        /// The wizard job needs no host, so it returns before StartAsync. Jobs that need only the
        /// host are handled next. Every other job first opens the project folder given as argument
        /// 1 and the file given as argument 2.
        /// </summary>
        public static async Task<IList<string>> RunAsync(string[] args)
        {
            var job = args[0];
            if (job == "wizard")
                return RunWizard(Arg(args, 1), args.Length > 2 ? args[2] : "MyApp");

            // The host goes into the static field as well as the local, so Main can still reach it
            // after this method returns.
            var host = started = await VisualStudioHost.StartAsync();
            var jobs = new Jobs(host);
            switch (job)
            {
                case "composition":
                    return host.CompositionErrors.ToList();
                case "commands":
                    // Menu commands are set up first, so FindCommand can see them. A command with
                    // no handler is labelled as an editor command of the view when its GUID is one
                    // of the two view command sets, and as "(no handler)" otherwise.
                    jobs.SetupMenuCommands();
                    // The context-menu and hidden editor commands are handled by the command targets of each dothtml view.
                    return Jobs.ReadCommandTable().Select(c => $"{c.Name} {c.Id.Guid}:{c.Id.ID} " +
                        (host.MenuCommandService.FindCommand(c.Id) != null ? "set up" : c.Id.Guid == PackageGuidsOfViews.ContextMenu || c.Id.Guid == PackageGuidsOfViews.DebugSnapshot ? "(editor command of the view)" : "(no handler)")).ToList();
                case "menu":
                    // The menu job also needs the handlers set up before it runs the named
                    // command.
                    jobs.SetupMenuCommands();
                    return jobs.MenuCommand(Arg(args, 1));
                case "serve":
                    Console.WriteLine("UI-testing server listening on " + Jobs.TestingServerUrl);
                    // With a number, the server runs for that many seconds ("serve 30" waits on a
                    // 30-second delay). Without one, the task source is never completed, so the
                    // server runs until the host is stopped.
                    return await jobs.ServeAsync(args.Length > 1 ? Task.Delay(TimeSpan.FromSeconds(Number(args, 1))) : new TaskCompletionSource<bool>().Task);
                case "options":
                    return jobs.OptionsPage(Arg(args, 1), args.Skip(2));
                case "icons":
                    // The project is opened for its side effect on the host; its return value is
                    // not kept.
                    WebProject.Open(host, Arg(args, 1));
                    return jobs.FileIcons(Arg(args, 1));
            }

            // These two calls run before the job name is checked. An unknown job given with fewer
            // than three arguments therefore reports a missing argument instead of "Unknown job".
            var project = WebProject.Open(host, Arg(args, 1));
            var document = host.OpenFile(Arg(args, 2));
            switch (job)
            {
                case "classify": return jobs.Classify(document).ToList();
                case "complete": return await jobs.CompleteAsync(document, Number(args, 3), Number(args, 4));
                // Arg(args, 5) is evaluated before the call, so it throws unless at least one text
                // or key follows the column.
                case "type": return jobs.Type(document, Number(args, 3), Number(args, 4), args.Skip(5).DefaultIfEmpty(Arg(args, 5)));
                case "errors": return await jobs.ErrorsAsync(document);
                case "quickinfo": return await jobs.QuickInfoAsync(document, Number(args, 3), Number(args, 4));
                // A sixth argument turns the listing of the light bulb's actions into invoking the
                // action of that name.
                case "actions": return args.Length > 5 ? await jobs.InvokeSuggestedActionAsync(document, Number(args, 3), Number(args, 4), args[5])
                        : await jobs.SuggestedActionsAsync(document, Number(args, 3), Number(args, 4));
                case "format": return jobs.FormatDocument(document);
                case "switch": return jobs.SwitchToViewModel(document);
                case "designer": return jobs.ViewDesigner(document);
                case "rename": return await jobs.RenameAsync(document, Number(args, 3), Number(args, 4), Arg(args, 5));
                case "definition": return new[] { jobs.GoToDefinition(document, Number(args, 3), Number(args, 4)) };
                case "command": return jobs.RunEditorCommand(document, Number(args, 3), Number(args, 4), Arg(args, 5), args.Length > 6 ? args[6] : null);
                // Line and column are used only when both are present. For example, "build p f 3"
                // has a length of 4, so both stay null.
                case "build": return await jobs.BuildAsync(project, document, args.Length > 4 ? Number(args, 3) : (int?)null, args.Length > 4 ? Number(args, 4) : (int?)null);
                default: throw new ArgumentException("Unknown job " + job);
            }
        }

        /// <summary>
        /// The extension keeps its settings and licence data in the user profile and calls its vendor's web API at the
        /// address its configuration names. The host gives it a profile folder of its own (under the temp folder) whose
        /// configuration points the API at the web API stand-in, started here on 127.0.0.1 (it refuses every sign-in and
        /// answers the marketing tips with the sample MarketingTip.json).
        /// </summary>
        private static WebApiServer.WebApiStandIn UseLocalProfileAndWebApi()
        {
            // Every profile path is placed under one fixed folder in the temp directory, shared by
            // all runs.
            var root = Path.Combine(Path.GetTempPath(), "DotVVM.Integration.VisualStudio.ExampleHost");
            // Both the XDG variables and APPDATA/LOCALAPPDATA are redirected, so the profile lands
            // in the same config and data folders whichever set the extension reads.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(root, "data"));
            Directory.CreateDirectory(root);
            var versionFile = Path.Combine(root, "version.json");
            File.WriteAllText(versionFile, "{\"Version\":\"" + DotVVM.Integration.VisualStudio.Common.VsPackagesConfiguration.Version + "\"}");
            // MarketingTip.json is read from the folder of the host's binaries, not from the
            // working directory.
            var webApi = new WebApiServer.WebApiStandIn(versionFile, tipsFile: Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MarketingTip.json")).Start();
            var paths = new DotVVM.Integration.VisualStudio.Configuration.Environment.DotvvmExtensionEnvironmentPaths(new DotVVM.Integration.VisualStudio.Configuration.Environment.EnvironmentFolderPathsProvider());
            var config = DotVVM.Integration.VisualStudio.Configuration.Environment.DotvvmTemporaryEnvironmentConfiguration.GetDefaultConfiguration();
            // The update check downloads the installer from URLs made with the vendor's domain: the stand-in's takes its place.
            config.DownloadInstaller = config.DownloadInstaller.Select(url => url.Replace(config.ProductionDomain, webApi.BaseAddress.TrimEnd('/'))).ToList();
            // This must follow the DownloadInstaller rewrite, because that rewrite searches for
            // the old ProductionDomain value.
            config.ProductionDomain = webApi.BaseAddress;
            // The configuration file's folder may not exist yet in a fresh profile, so it is
            // created before the file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(paths.TempConfigurationPath));
            File.WriteAllText(paths.TempConfigurationPath, Newtonsoft.Json.JsonConvert.SerializeObject(config));
            Jobs.UseRenamingInDothtmlFiles();
            return webApi;
        }

        /// <summary>The wizard as Visual Studio runs it for a new project, generating into a folder project.</summary>
        public static IList<string> RunWizard(string directory, string name)
        {
            // The folder is created before generation, and any files already in it appear in the
            // listing as well.
            Directory.CreateDirectory(directory);
            var wizard = new DotVVM.Integration.VisualStudio.DotvvmWizard.DotvvmProjectWizard();
            // The automation object is null, and the replacements select ASP.NET Core with the
            // CRUD sample under the given project name.
            wizard.RunStarted(null, new Dictionary<string, string> { ["$safeprojectname$"] = name, ["$AspNetCore$"] = "true", ["$AddCrud$"] = "true" },
                WizardRunKind.AsNewProject, new object[0]);
            // The returned dependencies are NuGet and libman packages, which are listed after the
            // files instead of being installed.
            var dependencies = wizard.GenerateSample(new DotVVM.Integration.VisualStudio.DotvvmWizard.Samples.Base.FolderProject(directory));
            // Because root is a full path, GetFiles returns full paths too. Substring(root.Length
            // + 1) then strips the root and its separator, so "/tmp/app/Views/x.dothtml" under
            // root "/tmp/app" becomes "file Views/x.dothtml".
            var root = Path.GetFullPath(directory);
            // The ordinal sort keeps the listing in the same order on every run and platform.
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => "file " + f.Substring(root.Length + 1))
                .Concat(dependencies.NugetPackages.Select(p => $"nuget {p.Id} {p.Version}"))
                .Concat(dependencies.LibmanPackages.Select(p => "libman " + p))
                .ToList();
        }

        /// <summary>
        /// args[0] always exists here because Main returns early on an empty array. The message
        /// names the job and the missing index.
        /// </summary>
        private static string Arg(string[] args, int index)
            => args.Length > index ? args[index] : throw new ArgumentException($"{args[0]}: argument {index} is missing.");

        /// <summary>
        /// Parsing uses int.TryParse with the current culture. Text such as "12a" raises an
        /// ArgumentException naming the job and the index.
        /// </summary>
        private static int Number(string[] args, int index)
            => int.TryParse(Arg(args, index), out var n) ? n : throw new ArgumentException($"{args[0]}: argument {index} is not a number.");
    }
}
