using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using Newtonsoft.Json;
using Xunit;

// The tests share one profile folder, one local server and the configuration singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DotVVM.Integration.VisualStudio.Common.Tests
{
    /// <summary>
    /// Points the user profile (ApplicationData, where the extension keeps its files and Mono its
    /// ProtectedData keys) at a temp folder, and the extension's API address at a server on 127.0.0.1,
    /// through the extension's own configuration file, before anything reads the configuration.
    /// </summary>
    public static class TestEnvironment
    {
        public static string Root { get; }
        public static LocalServer Server { get; }

        static TestEnvironment()
        {
            // One folder, emptied at the start of each run (the test host may end before ProcessExit).
            Root = Path.Combine(Path.GetTempPath(), "DotVVM.Integration.VisualStudio.Common.Tests");
            // The folder is emptied before the variables point at it, so files from an earlier run
            // never reach the tests.
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            // Both the XDG and the Windows variables are set so that whichever one the runtime
            // consults points into Root. The check below throws if neither took effect.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "data"));
            foreach (var folder in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData })
            {
                // Stopping here keeps the tests from reading or overwriting the real profile's
                // licence and configuration files.
                if (!Environment.GetFolderPath(folder).StartsWith(Root, StringComparison.Ordinal))
                    throw new InvalidOperationException("The user profile could not be redirected to a temp folder.");
            }

            Server = new LocalServer();
            // The configuration file must exist before EnvironmentConfiguration.Instance is first
            // read, because the singleton keeps the API address it loads then.
            var paths = new DotvvmExtensionEnvironmentPaths(new EnvironmentFolderPathsProvider());
            var config = DotvvmTemporaryEnvironmentConfiguration.GetDefaultConfiguration();
            config.ProductionDomain = Server.BaseUrl;
            Directory.CreateDirectory(Path.GetDirectoryName(paths.TempConfigurationPath));
            File.WriteAllText(paths.TempConfigurationPath, JsonConvert.SerializeObject(config));
        }

        public static DotvvmExtensionEnvironmentPaths Paths => EnvironmentConfiguration.Instance.GetPaths();
    }

    public class ReceivedRequest
    {
        public string Method { get; set; }
        public string PathAndQuery { get; set; }
        public string ContentType { get; set; }
        public string Body { get; set; }
    }

    /// <summary>
    /// HttpListener on a free port of 127.0.0.1: records each request and answers with Respond.
    /// </summary>
    public class LocalServer
    {
        private readonly HttpListener listener = new HttpListener();
        public BlockingCollection<ReceivedRequest> Requests { get; private set; } = new BlockingCollection<ReceivedRequest>();
        public Func<ReceivedRequest, (int Status, string Body)> Respond { get; set; } = r => (204, null);
        public string BaseUrl { get; }

        public LocalServer()
        {
            // Binding port 0 lets the OS pick a free port, which is then released for HttpListener
            // to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Reset(Func<ReceivedRequest, (int Status, string Body)> respond)
        {
            // A fresh collection drops whatever the previous test left unread.
            Requests = new BlockingCollection<ReceivedRequest>();
            Respond = respond;
        }

        public ReceivedRequest Next()
        {
            // Waits at most 10 seconds, so a request that never comes fails the test instead of
            // hanging it.
            Assert.True(Requests.TryTake(out var request, TimeSpan.FromSeconds(10)), "the server received no request");
            return request;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                // This runs on a background thread, so a blocked GetContext does not keep the test
                // process alive.
                var context = listener.GetContext();
                string body;
                // The body is always decoded as UTF-8, whatever charset the request names.
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var request = new ReceivedRequest
                {
                    Method = context.Request.HttpMethod,
                    PathAndQuery = context.Request.RawUrl,
                    ContentType = context.Request.ContentType,
                    Body = body
                };
                var (status, responseBody) = Respond(request);
                // The request is queued before the response is closed, so once a client call
                // returns, Next finds its request.
                Requests.Add(request);
                context.Response.StatusCode = status;
                if (responseBody != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(responseBody);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }
    }
}
