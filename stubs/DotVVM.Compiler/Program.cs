// Stand-in for the framework maker's view compiler, written from the package's calls only (DotvvmCompilerPathResolver,
// CompilationRunner, DotvvmCompilerManager, DotvvmConfigurationDeserializer): run as
// `DotVVM.Compiler.exe --json {WebSiteAssembly, WebSitePath, DothtmlFiles, ...}` with the environment variables
// webAssemblyPath and assemblySearchPath, it loads the web site assembly, runs its IDotvvmStartup.Configure on the
// framework's DotvvmConfiguration and writes one JSON object to the standard output: the configuration ("Configuration",
// in the shape the package's deserializer reads; only when SerializeConfig is true) and, per view, the errors the
// framework's parser and control resolver find ("Files"; no errors when CheckBindingErrors is false). A failure is
// written as lines starting with "!" and exit code 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DotVVM.Compiler
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var jsonIndex = Array.IndexOf(args, "--json");
            if (jsonIndex < 0 || jsonIndex + 1 >= args.Length)
            {
                Console.Error.WriteLine("Usage: DotVVM.Compiler.exe --json {\"WebSiteAssembly\": ..., \"WebSitePath\": ...}");
                return 2;
            }
            try
            {
                var options = (Dictionary<string, object>)Json.Parse(args[jsonIndex + 1]);
                var webAssembly = Environment.GetEnvironmentVariable("webAssemblyPath") ?? (string)options["WebSiteAssembly"];
                var searchPaths = new[] { Path.GetDirectoryName(Path.GetFullPath(webAssembly)) }
                    .Concat((Environment.GetEnvironmentVariable("assemblySearchPath") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    .ToList();
                // The framework and the web site's other references come from its output folder (or the search paths).
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                {
                    var name = new AssemblyName(e.Name).Name;
                    var file = searchPaths.Select(p => Path.Combine(p, name + ".dll")).FirstOrDefault(File.Exists);
                    return file == null ? null : Assembly.LoadFrom(file);
                };
                Console.WriteLine(Run(options, webAssembly));
                return 0;
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                foreach (var line in error.ToString().Split('\n'))
                    Console.WriteLine("!" + line.TrimEnd('\r'));
                return 1;
            }
        }

        /// <summary>Kept apart from Main so that the framework types load after the assembly resolver is set.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Run(Dictionary<string, object> options, string webAssembly)
        {
            var webSitePath = (string)options["WebSitePath"];
            var configuration = StartupRunner.Configure(Assembly.LoadFrom(webAssembly), webSitePath);
            var files = options.TryGetValue("DothtmlFiles", out var listed) && listed is List<object> list
                ? list.Cast<string>()
                : ViewChecker.FindViews(webSitePath);
            var checker = new ViewChecker(configuration, webSitePath);
            var checkErrors = options.TryGetValue("CheckBindingErrors", out var check) && check is true;
            var result = new Dictionary<string, object>
            {
                ["Files"] = files.ToDictionary(f => f.Replace('\\', '/'), f => (object)checker.Check(f, checkErrors)),
            };
            if (options.TryGetValue("SerializeConfig", out var serialize) && serialize is true)
                result["Configuration"] = ConfigurationWriter.Write(configuration);
            return Json.Write(result);
        }
    }
}
