// Stand-in for the vendor's web API: a local HTTP server (HttpListener on 127.0.0.1) that the extension's API address can
// point at. It always refuses sign-in, access tokens, licences and trials (403), answers the version query and the
// marketing tips with the content of a file each (no content without a tips file), answers downloads with 404, and
// accepts every other request (telemetry, activity log, reports, template usage) with 204 and no content. Each request
// is recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebApiServer
{
    public sealed class RecordedRequest
    {
        public RecordedRequest(string method, string path, string query, string body, int statusCode)
        {
            Method = method; Path = path; Query = query; Body = body; StatusCode = statusCode;
        }

        public string Method { get; }
        public string Path { get; }
        public string Query { get; }
        public string Body { get; }
        public int StatusCode { get; }
        public override string ToString() => $"{Method} {Path}{Query} -> {StatusCode}";
    }

    public sealed class WebApiStandIn : IDisposable
    {
        private static readonly string[] RefusedPaths =
        {
            "licenses/getaccesstoken", "licenses/refreshaccesstoken", "licenses/getuserlicenses",
            "licenses/getlicensestatus", "licenses/activatetrial", "extension/login", "customer/licenses"
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly List<RecordedRequest> requests = new List<RecordedRequest>();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private Task loop;

        /// <param name="versionFile">File whose content answers the version query (a JSON value).</param>
        /// <param name="port">Port on 127.0.0.1; 0 picks a free one.</param>
        /// <param name="tipsFile">File whose content answers the marketing tips query (a JSON object).</param>
        public WebApiStandIn(string versionFile, int port = 0, string tipsFile = null)
        {
            VersionFile = versionFile;
            TipsFile = tipsFile;
            Port = port == 0 ? FreePort() : port;
            BaseAddress = $"http://127.0.0.1:{Port}/";
            listener.Prefixes.Add(BaseAddress);
        }

        public string VersionFile { get; }
        public string TipsFile { get; }
        public int Port { get; }
        /// <summary>The address to use as the API domain, e.g. http://127.0.0.1:5123/.</summary>
        public string BaseAddress { get; }
        public IReadOnlyList<RecordedRequest> Requests { get { lock (requests) return requests.ToArray(); } }
        public event Action<RecordedRequest> RequestHandled;

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            try { return ((IPEndPoint)l.LocalEndpoint).Port; }
            finally { l.Stop(); }
        }

        public WebApiStandIn Start()
        {
            listener.Start();
            loop = Task.Run(ServeAsync);
            return this;
        }

        private async Task ServeAsync()
        {
            while (!stop.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (stop.IsCancellationRequested || !listener.IsListening)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"{context.Request.Url}: {e.Message}");
                    try { context.Response.Abort(); } catch (Exception) { }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                body = reader.ReadToEnd();

            var path = request.Url.AbsolutePath.Trim('/');
            var route = path.StartsWith("api/", StringComparison.OrdinalIgnoreCase) ? path.Substring(4) : path;
            route = route.ToLowerInvariant();

            int status;
            string responseBody = null;
            if (RefusedPaths.Contains(route))
            {
                status = 403;
                responseBody = "{\"Message\":\"Sign-in and licences are not available from this server.\"}";
            }
            else if (route == "extension/currentversion")
            {
                if (VersionFile != null && File.Exists(VersionFile))
                {
                    status = 200;
                    responseBody = File.ReadAllText(VersionFile).Trim();
                }
                else
                {
                    status = 404;
                }
            }
            else if (route == "marketingtips/getmarketingtips" && TipsFile != null && File.Exists(TipsFile))
            {
                status = 200;
                responseBody = File.ReadAllText(TipsFile).Trim();
            }
            else if (route.StartsWith("extension/download", StringComparison.Ordinal))
            {
                status = 404;
            }
            else
            {
                status = 204;
            }

            var response = context.Response;
            response.StatusCode = status;
            if (responseBody != null)
            {
                var bytes = Encoding.UTF8.GetBytes(responseBody);
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();

            var recorded = new RecordedRequest(request.HttpMethod, "/" + path, request.Url.Query, body, status);
            lock (requests) requests.Add(recorded);
            RequestHandled?.Invoke(recorded);
        }

        public void Dispose()
        {
            stop.Cancel();
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
            try { loop?.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
        }
    }

    public static class Program
    {
        /// <summary>
        /// Usage: WebApiServer [--port N] [--version-file PATH] [--tips-file PATH] [--seconds N]
        /// Prints the base address, then one line per request; stops on Enter, end of input, or after --seconds.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 0, seconds = 0;
            string versionFile = null, tipsFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--version-file": versionFile = args[++i]; break;
                    case "--tips-file": tipsFile = args[++i]; break;
                    case "--seconds": seconds = int.Parse(args[++i]); break;
                    default:
                        Console.Error.WriteLine("Usage: WebApiServer [--port N] [--version-file PATH] [--tips-file PATH] [--seconds N]");
                        return 2;
                }
            }

            using (var server = new WebApiStandIn(versionFile, port, tipsFile))
            {
                server.RequestHandled += r => Console.WriteLine(r);
                server.Start();
                Console.WriteLine(server.BaseAddress);
                if (seconds > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                else
                    Console.In.ReadLine();
            }
            return 0;
        }
    }
}
