/*
 * Receives diagnostics reports over local TCP and forwards them through the messenger. Start binds
 * a loopback listener on the first free port from 15000 up and writes that host and port as JSON
 * to the diagnostics configuration file. It then accepts connections until Stop. The full text of
 * each connection becomes one DiagnosticsInformationReceivedMessage.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using DotVVM.Framework.Diagnostics;
using DotVVM.Framework.Diagnostics.Models;
using DotVVM.Integration.VisualStudio.Diagnostics.Messages;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Services.Diagnostics
{
    [Export(typeof(IDiagnosticsHubService))]
    class DiagnosticsHubService : IDiagnosticsHubService
    {
        private readonly TcpServer tcpServer;

        private readonly IMessengerService messenger;

        [ImportingConstructor]
        public DiagnosticsHubService(IMessengerService messenger)
        {
            this.tcpServer = new TcpServer();
            this.tcpServer.DataReceived += TcpDataReceived;
            this.messenger = messenger;
        }

        public Task Start()
        {
            return StartServer();
        }

        public void Stop()
        {
            tcpServer.Stop();
        }

        private async Task StartServer()
        {
            var port = 15000;
            // Binding comes before the file is written, so the saved port is the one actually
            // bound; for example, with 15000 taken and 15001 free, 15001 is saved.
            port = await StartServer(port);

            SaveConfiguration(port);

            // Completes when the accept loop ends after Stop, or faults on any other socket error.
            await tcpServer.Listen();
        }

        private void SaveConfiguration(int port)
        {
            //save configuration
            var configuration = new DiagnosticsServerConfiguration
            {
                HostName = "localhost",
                Port = port
            };
            var jsonData = JsonConvert.SerializeObject(configuration);
            var file = new FileInfo(DiagnosticsServerConfiguration.DiagnosticsFilePath);
            file.Directory?.Create();
            File.WriteAllText(DiagnosticsServerConfiguration.DiagnosticsFilePath, jsonData);
        }

        private async Task<int> StartServer(int port)
        {
            try
            {
                tcpServer.Start(port);

                return port;
            }
            catch (SocketException)
            {
                // A SocketException from binding, such as the port already in use, moves on to the
                // next port.
                port++;
                return await StartServer(port);
            }
        }

        private void TcpDataReceived(object sender, string s)
        {
            DiagnosticsInformation diagnosticsInfo;
            try
            {
                diagnosticsInfo = JsonConvert.DeserializeObject<DiagnosticsInformation>(s);
            }
            catch (JsonException)
            {
                // A report that is not JSON is dropped: thrown here, it would end the process
                // (this runs inside the async void ReceiveData).
                return;
            }
            // The message is sent on the pool thread that read the connection, not on the UI
            // thread.
            messenger.Send(new DiagnosticsInformationReceivedMessage(diagnosticsInfo));
        }
    }

    /// <summary>
    /// Loopback TCP listener where each connection carries one message: the client writes its text
    /// and closes, and DataReceived fires with everything read.
    /// </summary>
    class TcpServer : IServer
    {
        private TcpListener listener;

        public event EventHandler<string> DataReceived;

        private bool keepRunning = true;

        public void Start(int port)
        {
            listener = new TcpListener(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port));
            listener.Start();
        }

        public async Task Listen()
        {
            while (keepRunning)
            {
                try
                {
                    var client = await listener.AcceptTcpClientAsync();
                    // Reading is handed to the thread pool so the loop can accept the next client
                    // at once.
                    System.Threading.ThreadPool.QueueUserWorkItem(ReceiveData, client);
                }
                catch (SocketException sex)
                {
                    // Stop makes a pending accept fail with Interrupted or
                    // ObjectDisposedException, which ends the loop quietly; other socket errors
                    // reach Listen's caller.
                    if (sex.SocketErrorCode == SocketError.Interrupted)
                    {
                        break;
                    }
                    throw;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
            }
        }

        public void Stop()
        {
            // Cleared first so the loop exits rather than accepting again after the listener
            // stops.
            keepRunning = false;
            listener.Stop();
            listener = null;
        }

        private void NotifyDataReceived(string data)
        {
            DataReceived?.Invoke(this, data);
        }

        private async void ReceiveData(object state)
        {
            if (state is TcpClient tcpCLient)
            {
                using (var stream = tcpCLient.GetStream())
                {
                    using (var reader = new StreamReader(stream))
                    {
                        try
                        {
                            // Completes only when the client closes its side; an IOException from
                            // a broken connection drops the report.
                            NotifyDataReceived( await reader.ReadToEndAsync());
                        }
                        catch (IOException)
                        {
                        }
                        catch (JsonException)
                        {
                        }
                    }
                }
            }
        }
    }
}
