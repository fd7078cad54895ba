using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.API;
using DotvvmWeb.WebApi.Models;
using DotvvmWeb.WebApi.Models.Licensing;
using Newtonsoft.Json;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Common.Tests
{
    public class RestApiFacadeTests
    {
        /// <summary>
        /// The server is shared by all tests. Each test calls Reset first, so Next never returns a
        /// request left over from an earlier test.
        /// </summary>
        private readonly LocalServer server = TestEnvironment.Server;

        [Fact]
        public async Task PostSendsTheObjectAsJsonAndReadsTheReply()
        {
            server.Reset(r => (200, "{\"Version\":\"4.1.2.3\",\"ReleaseDate\":\"2030-01-02T00:00:00\"}"));
            var facade = RestApiFacade<VersionReleasementInfo>.GetInstance();
            facade.Domain = server.BaseUrl;

            // A relative path is joined to Domain. The non-ASCII address checks that the JSON body
            // reaches the server intact as UTF-8.
            var reply = await facade.PerformPostRequest(new ClientInfo { EmailAddress = "jiří@mail.test" }, "api/release");

            Assert.Equal(new Version(4, 1, 2, 3), reply.Version);
            var request = server.Next();
            Assert.Equal("POST", request.Method);
            Assert.Equal("/api/release", request.PathAndQuery);
            Assert.StartsWith("application/json", request.ContentType);
            Assert.Equal("jiří@mail.test", JsonConvert.DeserializeObject<ClientInfo>(request.Body).EmailAddress);

            server.Reset(r => (204, null));
            // A 204 with no body yields null rather than an exception. An absolute URL is used as
            // given instead of being joined to Domain.
            Assert.Null(await facade.PerformPostRequest(new object(), server.BaseUrl + "api/empty"));
        }

        [Fact]
        public async Task GetReadsTheDomainOrAUrlWithTheValuesJoinedToItsQuery()
        {
            server.Reset(r => (200, "{\"Version\":\"4.0.700.0\"}"));
            var facade = RestApiFacade<VersionReleasementInfo>.GetInstance();
            // With no arguments the Domain itself is requested, query included.
            facade.Domain = server.BaseUrl + "api/extension/CurrentVersion?type=3";

            Assert.Equal(new Version(4, 0, 700, 0), (await facade.PerformGetRequestAsync()).Version);
            Assert.Equal("/api/extension/CurrentVersion?type=3", server.Next().PathAndQuery);

            facade.Domain = server.BaseUrl;
            var values = new Dictionary<string, string> { ["b"] = "x y&z" };
            Assert.NotNull(await facade.PerformGetRequestAsync(values, "api/items?a=1"));
            Assert.Equal("/api/items?a=1&b=x%20y%26z", server.Next().PathAndQuery);
            Assert.NotNull(facade.PerformGetRequest(values, server.BaseUrl + "api/other"));
            var request = server.Next();
            Assert.Equal("GET", request.Method);
            Assert.Equal("/api/other?b=x%20y%26z", request.PathAndQuery);
        }

        [Fact]
        public async Task AFailingResponseThrowsAWebExceptionWithItsStatus()
        {
            server.Reset(r => (500, "{\"DevMessage\":\"boom\"}"));
            var facade = RestApiFacade<ResponseBaseViewModel>.GetInstance();
            facade.Domain = server.BaseUrl;

            var post = await Assert.ThrowsAsync<WebException>(() => facade.PerformPostRequest(new object(), "api/fail"));
            // The failed response stays on the WebException, so callers can read its status.
            Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)post.Response).StatusCode);
            var get = await Assert.ThrowsAsync<WebException>(() => facade.PerformGetRequestAsync(null, "api/fail"));
            Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)get.Response).StatusCode);
        }

        [Fact]
        public async Task JsonFacadePostsJsonAndAForbiddenReplySurfacesWithItsStatus()
        {
            server.Reset(r => (200, "{\"Version\":\"4.1.2.3\"}"));

            var reply = await new JsonRestApiFacade().PerformPostRequestAsync<VersionReleasementInfo>(server.BaseUrl + "api/release", new ClientInfo { EmailAddress = "user@mail.test" });

            Assert.Equal(new Version(4, 1, 2, 3), reply.Version);
            var request = server.Next();
            Assert.Equal("POST", request.Method);
            Assert.StartsWith("application/json", request.ContentType);
            Assert.Equal("user@mail.test", JsonConvert.DeserializeObject<ClientInfo>(request.Body).EmailAddress);

            server.Reset(r => (403, null));
            var facade = new JsonRestApiFacade();
            // A Content-Type header already set by the caller does not stop the post; the 403
            // still surfaces as a WebException.
            facade.Headers.Add(HttpRequestHeader.ContentType, "application/json");
            var error = await Assert.ThrowsAsync<WebException>(() => facade.PerformPostRequestAsync<UserLicenses>(server.BaseUrl + "api/licenses/GetUserLicenses", new UserAccessData()));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)error.Response).StatusCode);
        }
    }
}
