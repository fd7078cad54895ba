/*
 * Sends each message as one HTTP upload to a fixed URL and returns the decoded reply, which it
 * also stores in LastResponse. A DefaultResponseMessage that carries an exception is turned back
 * into a thrown EncodableException. Before that exception is logged and rethrown, its remote
 * message and stack trace are written into Exception's private fields by reflection.
 */
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using System;
using System.Net;
using System.Reflection;
using System.Text.Json;

namespace DotVVM.Integration.VisualStudio.UITestingHelper
{
    public class TestingClient
    {
        private readonly string url;
        private MessageEncoder encoder;

        public Action<string> LogFunction { get; set; } = s => { };
        
        public TestingClient(string url)
        {
            this.url = url;
            encoder = new MessageEncoder();
        }

        public object LastResponse { get; set; }

        /// <summary>
        /// A new WebClient is created and disposed on every call. Only EncodableException is caught
        /// here, so transport and decoding errors pass out without being logged.
        /// </summary>
        public object SendMessage(object message)
        {
            using (var client = new CustomWebClient())
            {
                try
                {
                    LogFunction($"REQUEST: {JsonSerializer.Serialize(message)}\r\n");
                    var encodedMessage = encoder.EncodeMessage(message);

                    var bytes = client.UploadData(url, encodedMessage);
                    // Because of this pause, every call takes at least 50 ms longer than the round
                    // trip.
                    System.Threading.Thread.Sleep(50);

                    LastResponse = encoder.DecodeMessage(bytes);

                    // LastResponse is set before the throw, so a caller that catches the exception
                    // can still read the reply.
                    if ((LastResponse as DefaultResponseMessage)?.Exception is Exception decodedException)
                    {
                        throw (MessageEncoder.EncodableException)decodedException;
                    }

                    LogFunction($"RESPONSE: {JsonSerializer.Serialize(LastResponse)}\r\n\r\n\r\n");
                    return LastResponse;
                }
                catch (MessageEncoder.EncodableException ex)
                {
                    // Writing these fields makes Message, StackTrace and ToString show the remote
                    // values instead of the defaults left by the parameterless constructor.
                    typeof(Exception).GetField("_stackTrace", BindingFlags.NonPublic | BindingFlags.SetField | BindingFlags.Instance).SetValue(ex, ex.EncodableStackTrace);
                    typeof(Exception).GetField("_stackTraceString", BindingFlags.NonPublic | BindingFlags.SetField | BindingFlags.Instance).SetValue(ex, ex.EncodableStackTraceString);
                    typeof(Exception).GetField("_message", BindingFlags.NonPublic | BindingFlags.SetField | BindingFlags.Instance).SetValue(ex, ex.EncodableMessage);
                    LogFunction($"ERROR: {ex}\r\n\r\n\r\n");
                    throw;
                }
            }
        }

        /// <summary>
        /// Only a WebException counts as not ready; any other exception, such as a decoding
        /// failure, propagates to the caller.
        /// </summary>
        public bool IsServerReady()
        {
            try
            {
                SendMessage(new PingMessage());
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        private class CustomWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri uri)
            {
                var w = base.GetWebRequest(uri);
                // 1,200,000 ms is 20 minutes per request.
                w.Timeout = 1200000;
                return w;
            }
        }
    }
}
