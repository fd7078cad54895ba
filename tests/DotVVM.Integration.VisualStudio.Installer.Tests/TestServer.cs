/*
 * Serves canned HTTP answers on a loopback port and keeps a log of what was asked. The constructor
 * finds a free port, starts an HttpListener there and launches Serve on the thread pool. Serve
 * loops: it records each request's URL, looks up its path among the routes set by Map, and writes
 * back the mapped status and body, or an empty 404. Dispose stops the listener, which ends the
 * loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Installer.Tests
{
    /// <summary>
    /// HTTP server on 127.0.0.1 that plays the web API: answers mapped paths and records the requests.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, (int Status, byte[] Body)> routes = new ConcurrentDictionary<string, (int, byte[])>();
        private readonly ConcurrentQueue<Uri> requests = new ConcurrentQueue<Uri>();

        public TestServer()
        {
            // Binding to port 0 makes the OS pick a free port; the probe is stopped again so the
            // HttpListener can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        /// <summary>
        /// Returns a snapshot array, so callers can enumerate it while requests keep arriving.
        /// </summary>
        public IReadOnlyCollection<Uri> Requests => requests.ToArray();

        /// <summary>
        /// A second Map for the same path replaces the first. Keys are matched against
        /// AbsolutePath, so a route "/api/extension/DownloadExtension" also answers
        /// "/api/extension/DownloadExtension?x=1".
        /// </summary>
        public void Map(string path, int status, byte[] body) => routes[path] = (status, body);

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose stops the listener; that case ends the loop
                // quietly, while a failure during listening escapes and ends Serve.
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                requests.Enqueue(context.Request.Url);
                var response = routes.TryGetValue(context.Request.Url.AbsolutePath, out var route) ? route : (Status: 404, Body: new byte[0]);
                context.Response.StatusCode = response.Status;
                // The length is set before the body is written, so the response goes out with a
                // fixed Content-Length; a 404 gets length 0.
                context.Response.ContentLength64 = response.Body.Length;
                await context.Response.OutputStream.WriteAsync(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
