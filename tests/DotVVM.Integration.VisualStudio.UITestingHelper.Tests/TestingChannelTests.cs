/*
 * Starts a TestingServer in this process at its fixed local address, answers its messages through
 * Handle, and talks to it with a TestingClient, checking typed answers, exceptions carried back to
 * the client, and the not-ready case. The message encoder and the response helper for the current
 * line are tested directly as well. Each test instance holds the shared port lock until Dispose,
 * so a package test process cannot listen at the same address meanwhile.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using Xunit;

namespace DotVVM.Integration.VisualStudio.UITestingHelper.Tests
{
    /// <summary>
    /// The server listens on its own fixed local address, so these tests run one after another, and not while another
    /// test process may listen there.
    /// </summary>
    public class TestingChannelTests : IDisposable
    {
        private const string ServerUrl = "http://localhost:64023/";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test takes the lock afresh; Lock
        /// retries for up to ten minutes before letting the SocketException through.
        /// </summary>
        private readonly System.Net.Sockets.TcpListener portLock = DotVVM.Integration.VisualStudio.Tests.TestingServerPort.Lock();

        public void Dispose() => portLock.Stop();

        /// <summary>
        /// The client waits up to 20 minutes for an answer; a test gives up after 30 seconds.
        /// </summary>
        private static T Within30Seconds<T>(Func<T> send)
        {
            var sending = Task.Run(send);
            // If the wait times out the assertion fails; otherwise GetResult rethrows the send's
            // own exception rather than an AggregateException, which lets Assert.Throws see
            // EncodableException below.
            Assert.True(((IAsyncResult)sending).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "The server did not answer.");
            return sending.GetAwaiter().GetResult();
        }

        private static object Handle(object message)
        {
            switch (message)
            {
                case GetTextBufferStateMessage _:
                    return new GetTextBufferStateResponseMessage { Text = "<dot:Button />", SelectionStart = 5, SelectionLength = 6 };
                case OpenProjectItemMessage open:
                    // The exception is thrown and caught rather than just created, so it carries a
                    // stack trace naming Handle, which the exception test checks.
                    try
                    {
                        throw new InvalidOperationException($"Project {open.ProjectName} was not found.");
                    }
                    catch (Exception ex)
                    {
                        return new DefaultResponseMessage { Exception = ex };
                    }
                default:
                    return new DefaultResponseMessage();
            }
        }

        [Fact]
        public void ClientGetsTypedResponsesFromServer()
        {
            using (var server = new TestingServer())
            {
                server.MessageReceived += m => Task.FromResult(Handle(m));
                var client = new TestingClient(ServerUrl);

                Assert.True(Within30Seconds(client.IsServerReady));
                var response = Assert.IsType<GetTextBufferStateResponseMessage>(Within30Seconds(() => client.SendMessage(new GetTextBufferStateMessage())));
                Assert.Equal("<dot:Button />", response.Text);
                Assert.Equal(5, response.SelectionStart);
                Assert.Equal(6, response.SelectionLength);
            }
        }

        [Fact]
        public void ServerExceptionIsThrownByClientWithItsMessageAndTrace()
        {
            using (var server = new TestingServer())
            {
                server.MessageReceived += m => Task.FromResult(Handle(m));
                var client = new TestingClient(ServerUrl);

                var ex = Assert.Throws<MessageEncoder.EncodableException>(() =>
                    Within30Seconds(() => client.SendMessage(new OpenProjectItemMessage { ProjectName = "Web1", ProjectRelativeFileName = "Views/Default.dothtml" })));
                Assert.Equal("Project Web1 was not found.", ex.Message);
                Assert.Contains(nameof(Handle), ex.EncodableStackTraceString);
            }
        }

        [Fact]
        public void ClientReportsServerNotReadyWhenNothingListens()
        {
            var client = new TestingClient(ServerUrl);

            // No server is started here, and the port lock keeps other test processes' servers
            // away, so nothing answers at the address.
            Assert.False(client.IsServerReady());
        }

        [Fact]
        public void EncoderRefusesTypesOutsideTheMessages()
        {
            var encoder = new MessageEncoder();
            // The payload names TestingClient, a type outside the messages, followed by a JSON
            // string argument; decoding must throw TypeLoadException rather than build that type.
            var payload = Encoding.UTF8.GetBytes(typeof(TestingClient).FullName + "|\"" + ServerUrl + "\"");

            Assert.Throws<TypeLoadException>(() => encoder.DecodeMessage(payload));
        }

        [Fact]
        public void CurrentLineTextIsTheLineHoldingTheCursor()
        {
            var state = new GetTextBufferStateResponseMessage { Text = "<div>\r\n  {{value: Name}}\r\n</div>", SelectionStart = 9 };
            // Index 9 falls on the second line: "<div>" takes indexes 0 to 4 and "\r\n" takes 5
            // and 6, so the line begins at 7, and the expected text keeps its trailing "\r\n".
            Assert.Equal("  {{value: Name}}\r\n", state.GetCurrentLineText());

            state.SelectionStart = state.Text.Length;
            // At the end of the text the last line is returned, with no line break after it.
            Assert.Equal("</div>", state.GetCurrentLineText());
        }
    }
}
