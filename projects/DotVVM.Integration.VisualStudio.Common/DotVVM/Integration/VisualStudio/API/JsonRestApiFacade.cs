/*
 * Sends JSON GET and POST requests and deserializes the replies. Every request shares one cookie
 * container and one header collection until Reset replaces both. Each call goes through
 * UseWebClient, which builds a fresh client bound to those shared objects and to a proxy read from
 * the stored options at that moment. PerformGetRequest blocks on the async version.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.Common.Options;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.API
{
    /// <summary>
    /// JSON requests through a WebClient that carries this facade's headers and cookies and the proxy
    /// from the stored proxy options. A failing response surfaces as the WebClient's WebException (with
    /// its Response); an empty reply body yields default(T).
    /// </summary>
    public class JsonRestApiFacade : IJsonRestApiFacade
    {
        public CookieContainer Container { get; set; } = new CookieContainer();

        public WebHeaderCollection Headers { get; private set; } = new WebHeaderCollection();

        public JsonSerializerSettings SerializationSettings { get; set; } = new JsonSerializerSettings();

        /// <summary>
        /// With no stored options, or with options disabled, this returns the system default proxy.
        /// Otherwise it builds a proxy from the stored URL, overrides the port when one is given,
        /// and adds credentials only when a user name is set.
        /// </summary>
        public async Task<IWebProxy> GetProxySettings()
        {
            var options = await new ProtectedProxyStorage().GetProxyOptions().ConfigureAwait(false);
            if (options == null || !options.Enabled)
            {
                return WebRequest.DefaultWebProxy;
            }

            var address = new UriBuilder(options.Url);
            if (!string.IsNullOrWhiteSpace(options.Port))
            {
                // A port that is not a whole number makes int.Parse throw, so the request never
                // starts.
                address.Port = int.Parse(options.Port);
            }
            var proxy = new WebProxy(address.Uri, options.BypassOnLocal);
            if (!string.IsNullOrEmpty(options.Username))
            {
                proxy.Credentials = new NetworkCredential(options.Username, options.Password);
            }
            return proxy;
        }

        public T PerformGetRequest<T>(string url, Dictionary<string, string> values = null)
        {
            // Runs the async request on a thread-pool thread and blocks until it finishes, so the
            // caller's synchronization context is not captured by the request.
            return Task.Run(() => PerformGetRequestAsync<T>(url, values)).GetAwaiter().GetResult();
        }

        public async Task<T> PerformGetRequestAsync<T>(string url, Dictionary<string, string> values = null)
        {
            var builder = new StringBuilder(url);
            if (values != null)
            {
                // Example: url "a?x=1" with values {k: "v w"} gives "a?x=1&k=v%20w". Without a
                // question mark in the url, the first pair starts with "?".
                var separator = url.Contains("?") ? "&" : "?";
                foreach (var item in values)
                {
                    builder.Append(separator).Append(Uri.EscapeDataString(item.Key)).Append("=").Append(Uri.EscapeDataString(item.Value));
                    separator = "&";
                }
            }

            var result = default(T);
            // UseWebClient awaits the callback before it returns, so result is set by the time it
            // is returned, unless the download throws.
            await UseWebClient(async client => result = Deserialize<T>(await client.DownloadStringTaskAsync(builder.ToString()))).ConfigureAwait(false);
            return result;
        }

        public async Task PerformPostRequestAsync(string url, object postData)
        {
            await PostAsync(url, postData).ConfigureAwait(false);
        }

        public async Task<T> PerformPostRequestAsync<T>(string url, object postData)
        {
            return Deserialize<T>(await PostAsync(url, postData).ConfigureAwait(false));
        }

        public void Reset()
        {
            // Clients built before this call keep the old container and headers, because these are
            // new objects.
            Container = new CookieContainer();
            Headers = new WebHeaderCollection();
        }

        public async Task UseWebClient(Func<WebClient, Task> action)
        {
            using (var client = new CookieAwareWebClient(Container))
            {
                client.Encoding = Encoding.UTF8;
                client.Headers = Headers;
                client.Proxy = await GetProxySettings().ConfigureAwait(false);
                await action(client).ConfigureAwait(false);
            }
        }

        private async Task<string> PostAsync(string url, object postData)
        {
            // The content type is written to the shared Headers and stays there for later
            // requests. A value the caller set first is kept.
            if (Headers[HttpRequestHeader.ContentType] == null)
            {
                Headers[HttpRequestHeader.ContentType] = "application/json";
            }

            string response = null;
            var body = JsonConvert.SerializeObject(postData, SerializationSettings);
            await UseWebClient(async client => response = await client.UploadStringTaskAsync(url, WebRequestMethods.Http.Post, body)).ConfigureAwait(false);
            return response;
        }

        private T Deserialize<T>(string response)
        {
            // A blank or whitespace reply gives default(T), for example null for a class or 0 for
            // an int.
            return string.IsNullOrWhiteSpace(response) ? default(T) : JsonConvert.DeserializeObject<T>(response, SerializationSettings);
        }

        /// <summary>
        /// Puts the shared container on every HTTP request the client creates, so cookies set by
        /// one reply are sent with later requests.
        /// </summary>
        private class CookieAwareWebClient : WebClient
        {
            private readonly CookieContainer container;

            public CookieAwareWebClient(CookieContainer container)
            {
                this.container = container;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                // Non-HTTP requests are returned without a cookie container.
                if (request is HttpWebRequest httpRequest)
                {
                    httpRequest.CookieContainer = container;
                }
                return request;
            }
        }
    }
}
