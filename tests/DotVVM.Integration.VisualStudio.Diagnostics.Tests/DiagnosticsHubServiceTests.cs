using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Framework.Diagnostics;
using DotVVM.Integration.VisualStudio.Diagnostics.Messages;
using DotVVM.Integration.VisualStudio.Diagnostics.Services;
using DotVVM.Integration.VisualStudio.Diagnostics.Services.Diagnostics;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Tests
{
    /// <summary>
    /// The hub writes its address to the diagnostics file under the temp folder; a file that was
    /// there before the test is put back afterwards.
    /// </summary>
    public class DiagnosticsHubServiceTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly string configPath = DiagnosticsServerConfiguration.DiagnosticsFilePath;
        private readonly string previousConfig;
        private readonly ConcurrentQueue<DiagnosticsInformationReceivedMessage> received = new ConcurrentQueue<DiagnosticsInformationReceivedMessage>();
        private readonly DiagnosticsHubService hub;

        public DiagnosticsHubServiceTests()
        {
            Assert.StartsWith(Path.GetTempPath(), configPath);
            previousConfig = File.Exists(configPath) ? File.ReadAllText(configPath) : null;

            var messenger = new MessengerService();
            messenger.Register<DiagnosticsInformationReceivedMessage>(received.Enqueue);
            hub = new DiagnosticsHubService(messenger);
        }

        public void Dispose()
        {
            if (previousConfig != null)
            {
                File.WriteAllText(configPath, previousConfig);
            }
            else if (File.Exists(configPath))
            {
                File.Delete(configPath);
            }
        }

        private int SavedPort()
        {
            var config = JObject.Parse(File.ReadAllText(configPath));
            Assert.Equal("localhost", (string)config["HostName"]);
            return (int)config["Port"];
        }

        private static void Send(int port, string data)
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                var bytes = Encoding.UTF8.GetBytes(data);
                client.GetStream().Write(bytes, 0, bytes.Length);
            }
        }

        private void WaitForMessages(int count)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (received.Count < count && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
            }
            Assert.Equal(count, received.Count);
        }

        private void StopAndWait(Task listening)
        {
            hub.Stop();
            Assert.True(listening.Wait(Timeout), "Listening did not end after Stop.");
        }

        [Fact]
        public void ReportsSentOverTcpArePublishedThroughTheMessenger()
        {
            var listening = hub.Start();
            var port = SavedPort();
            Assert.True(port >= 15000);

            Send(port, "{\"Url\":\"/first\",\"Status\":200,\"RequestHeaders\":[{\"Key\":\"Host\",\"Value\":\"localhost\"}]}");
            Send(port, "{\"Url\":\"/second\",\"Status\":500,\"Exception\":\"boom\"}");
            WaitForMessages(2);

            var reports = received.Select(m => m.DiagnosticsInformation).OrderBy(i => i.Url).ToList();
            Assert.Equal("/first", reports[0].Url);
            Assert.Equal(200, reports[0].Status);
            Assert.Equal("localhost", reports[0].RequestHeaders.Single(h => h.Key == "Host").Value);
            Assert.Equal("/second", reports[1].Url);
            Assert.Equal("boom", reports[1].Exception);

            StopAndWait(listening);
        }

        /// <summary>
        /// An empty report is published without information; one that is not JSON is dropped and
        /// the hub goes on receiving.
        /// </summary>
        [Fact]
        public void EmptyReportIsPublishedEmptyAndBrokenReportIsDropped()
        {
            var listening = hub.Start();
            var port = SavedPort();

            Send(port, "");
            WaitForMessages(1);
            Send(port, "{\"Url\": broken");
            Send(port, "{\"Url\":\"/after\"}");
            WaitForMessages(2);
            Thread.Sleep(200);

            var messages = received.ToList();
            Assert.Equal(2, messages.Count);
            Assert.Null(messages[0].DiagnosticsInformation);
            Assert.Equal("/after", messages[1].DiagnosticsInformation.Url);

            StopAndWait(listening);
        }

        [Fact]
        public void TakenPortMakesTheHubListenOnTheNextOneAndSaveIt()
        {
            TcpListener blocker = null;
            try
            {
                blocker = new TcpListener(IPAddress.Loopback, 15000);
                blocker.Start();
            }
            catch (SocketException)
            {
                // 15000 is taken already, which is the case under test.
                blocker = null;
            }

            try
            {
                var listening = hub.Start();
                var port = SavedPort();
                Assert.True(port > 15000);

                Send(port, "{\"Url\":\"/moved\"}");
                WaitForMessages(1);
                Assert.Equal("/moved", received.Single().DiagnosticsInformation.Url);

                StopAndWait(listening);
            }
            finally
            {
                blocker?.Stop();
            }
        }
    }
}
