/*
 * Listens on a fixed local prefix from construction until Dispose. For each request it decodes the
 * body, passes the message to the MessageReceived handlers and writes back the encoded reply.
 * Requests are served one at a time, because the next context is awaited only after the previous
 * response is closed.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.UITestingHelper
{
    public class TestingServer : IDisposable
    {
        private HttpListener listener;
        private MessageEncoder encoder;

        /// <summary>
        /// Listening starts in the constructor, so a handler should be subscribed before any
        /// request can arrive. With no handler, the await in OnMessageReceived receives a null task
        /// and throws.
        /// </summary>
        public event Func<object, Task<object>> MessageReceived;

        public TestingServer()
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:64023/");
            encoder = new MessageEncoder();
            Listen();
        }

        public async void Listen()
        {
            listener.Start();

            while (!isDisposed)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception) when (isDisposed)
                {
                    // Dispose aborts the listener, which ends the pending wait with an exception.
                    break;
                }

                // The buffer is sized from Content-Length, so every request must send that header.
                // The loop stops early if the stream ends before the buffer is full.
                var requestBuffer = new byte[(int)ctx.Request.ContentLength64];
                var offset = 0;
                while (offset < requestBuffer.Length)
                {
                    var read = ctx.Request.InputStream.Read(requestBuffer, offset, requestBuffer.Length - offset);
                    if (read <= 0) break;
                    offset += read;
                }

                var msg = encoder.DecodeMessage(requestBuffer);
                // The result must be non-null and resolvable on the client side: a bool, a string
                // or a Messages type. Failures come back as a DefaultResponseMessage with
                // Exception set.
                var response = await OnMessageReceived(msg);

                var responseBuffer = encoder.EncodeMessage(response);

                ctx.Response.StatusCode = (int)HttpStatusCode.OK;
                ctx.Response.ContentType = "text/plain";
                ctx.Response.OutputStream.Write(responseBuffer, 0, responseBuffer.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// With several subscribers, every handler is invoked, but only the last one's task is
        /// awaited.
        /// </summary>
        protected virtual async Task<object> OnMessageReceived(object obj)
        {
            return await MessageReceived?.Invoke(obj);
        }

        private bool isDisposed = false;
        public void Dispose()
        {
            // The flag is set before Abort so that the catch filter in Listen already sees it.
            isDisposed = true;
            listener.Abort();
        }
    }
}
