/*
 * Sends JSON requests over HTTP and turns JSON response bodies into instances of T with Json.NET.
 * Every request method first resolves its url through GetAbsoluteUrl, so Domain must hold a
 * parseable base address whenever url is null or relative. GET variants build a query string from
 * a dictionary and append it to the resolved address, while the POST variant serializes its
 * argument into the request body. Each method then reads the whole response body as a string and
 * hands it to deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.API
{
    /// <summary>
    /// T is the type every response body is deserialized into; one instance serves any number of
    /// endpoints under the same Domain.
    /// </summary>
    public class RestApiFacade<T> 
    {
        /// <summary>
        /// Base address that null and relative urls are resolved against; absolute urls ignore it.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Returns a fresh instance on every call, so Domain set on one instance is not shared with
        /// others.
        /// </summary>
        public static RestApiFacade<T> GetInstance()
        {
            return new RestApiFacade<T>();
        }

        /// <summary>
        /// Performs post request and deserializes the response content to instance of T.
        /// If there is no response content, the method returns the default value of T.
        /// </summary>
        public virtual async Task<T> PerformPostRequest(object request, string url)
        {
            string absoluteUrl = GetAbsoluteUrl(url);

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(absoluteUrl);

            // The body length is taken from the UTF-8 bytes, not the character count, so non-ASCII
            // text gets the right length.
            byte[] serializedRequest = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request).ToCharArray());

            webRequest.Method = WebRequestMethods.Http.Post;
            webRequest.ContentType = "application/json";
            webRequest.Headers["ContentLength"] = serializedRequest.Length.ToString();
            // The body must be fully written and its stream closed before the response is
            // requested.
            using (Stream requestStream = await webRequest.GetRequestStreamAsync())
            {
                requestStream.Write(serializedRequest, 0, serializedRequest.Length);
            }      

            using (WebResponse response = await webRequest.GetResponseAsync())
            {
                // A 204 response returns default(T) without touching the response stream.
                if (((HttpWebResponse)response).StatusCode == HttpStatusCode.NoContent)
                    return default(T);

                Stream data = response.GetResponseStream();

                if (data != null)
                {
                    using (StreamReader dataReader = new StreamReader(data))
                    {
                        string responseObject = dataReader.ReadToEnd();
                        return deserialize(responseObject);
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Blocking twin of PerformGetRequestAsync; it builds the address the same way but waits on
        /// the response synchronously.
        /// </summary>
        public virtual T PerformGetRequest(Dictionary<string,string> values = null, string url = null)
        {
            StringBuilder builder = new StringBuilder();
            if (values != null)
            {
                // Each pair is escaped and followed by '&', so {"q":"a b"} gives "q=a%20b&"; a
                // null value makes Uri.EscapeDataString throw.
                foreach (var item in values)
                {
                    builder.Append(Uri.EscapeDataString(item.Key));
                    builder.Append("=");
                    builder.Append(Uri.EscapeDataString(item.Value));
                    builder.Append("&");
                }

                // Only strips the trailing '&' when at least one pair was written; an empty
                // dictionary leaves the builder empty.
                if (!String.IsNullOrWhiteSpace(builder.ToString()))
                {
                    builder.Remove(builder.Length - 1, 1);
                }
            }

            string rest = builder.ToString();
            builder.Clear();
            string absolute = GetAbsoluteUrl(url);
            builder.Append(absolute);
            // The query is appended only when url is given, so values passed with a null url are
            // dropped and Domain is requested as is; a url already containing '?' gets "&"
            // instead, e.g. "items?a=1" becomes "items?a=1&q=x".
            if (url != null && !String.IsNullOrWhiteSpace(rest))
            {
                builder.Append(url.Contains("?") ? "&" : "?");
                builder.Append(rest);
            }

            HttpWebRequest webRequest = (HttpWebRequest) WebRequest.Create(builder.ToString());
            webRequest.Method = WebRequestMethods.Http.Get;
            webRequest.ContentType = "application/json";

            using (WebResponse response = webRequest.GetResponse())
            {
                Stream data = response.GetResponseStream();

                if (data != null)
                {
                    using (StreamReader dataReader = new StreamReader(data))
                    {
                        string responseObject = dataReader.ReadToEnd();
                        return deserialize(responseObject);
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Same address construction as PerformGetRequest, but both the response and the body read
        /// are awaited.
        /// </summary>
        public virtual async Task<T> PerformGetRequestAsync(Dictionary<string, string> values = null, string url = null)
        {
            StringBuilder builder = new StringBuilder();
            if (values != null)
            {
                foreach (var item in values)
                {
                    builder.Append(Uri.EscapeDataString(item.Key));
                    builder.Append("=");
                    builder.Append(Uri.EscapeDataString(item.Value));
                    builder.Append("&");
                }

                if (!String.IsNullOrWhiteSpace(builder.ToString()))
                {
                    builder.Remove(builder.Length - 1, 1);
                }
            }

            string rest = builder.ToString();
            builder.Clear();
            string absolute = GetAbsoluteUrl(url);
            builder.Append(absolute);
            if (url != null && !String.IsNullOrWhiteSpace(rest))
            {
                builder.Append(url.Contains("?") ? "&" : "?");
                builder.Append(rest);
            }

            HttpWebRequest webRequest = HttpWebRequest.CreateHttp(builder.ToString());
            webRequest.Method = WebRequestMethods.Http.Get;
            webRequest.ContentType = "application/json";

            using (WebResponse response = await webRequest.GetResponseAsync())
            {
                Stream data = response.GetResponseStream();

                if (data != null)
                {
                    using (StreamReader dataReader = new StreamReader(data))
                    {
                        string responseObject = await dataReader.ReadToEndAsync();
                        return deserialize(responseObject);
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Resolves the target address: null gives Domain, an absolute url is returned unchanged,
        /// and a relative url replaces Domain's path.
        /// </summary>
        private string GetAbsoluteUrl(string url)
        {
            if (url == null)
            {
                return Domain;
            }
 
            Uri urlUri = new Uri(url, UriKind.RelativeOrAbsolute);

            string absolutePath = "";
            if (urlUri.IsAbsoluteUri == false)
            {
                // The path and the query are set apart, so a query in url is not escaped into the path.
                var parts = url.Split(new[] { '?' }, 2);
                var absoluteUri = new UriBuilder(Domain)
                {
                    Path = parts[0]
                };
                if (parts.Length > 1)
                {
                    absoluteUri.Query = parts[1];
                }
                absolutePath = absoluteUri.ToString();
            }
            else
            {
                absolutePath = url;
            }

            return absolutePath;
        }

        /// <summary>
        /// Shared by all three request methods, so every response body must be JSON that Json.NET
        /// can map onto T.
        /// </summary>
        private T deserialize(string serializedInstance)
        {
            return JsonConvert.DeserializeObject<T>(serializedInstance);
        }
    }
}
