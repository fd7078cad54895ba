/*
 * Contract for a JSON REST client whose cookie container, headers and serializer settings are
 * shared across its GET and POST calls. GETs come in synchronous and asynchronous forms with
 * optional query values, and callers can also run their own async work against a WebClient.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Common
{
    public interface IJsonRestApiFacade
    {
        CookieContainer Container { get; set; }

        WebHeaderCollection Headers { get; }

        JsonSerializerSettings SerializationSettings { get; set; }

        Task<IWebProxy> GetProxySettings();

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>")]
        T PerformGetRequest<T>(string url, Dictionary<string, string> values = null);

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>")]
        Task<T> PerformGetRequestAsync<T>(string url, Dictionary<string, string> values = null);
        Task PerformPostRequestAsync(string url, object postData);

        Task<T> PerformPostRequestAsync<T>(string url, object postData);

        void Reset();

        /// <summary>
        /// Callers supply the work as an async delegate that receives a WebClient.
        /// </summary>
        Task UseWebClient(Func<WebClient, Task> action);
    }
}
