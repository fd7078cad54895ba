using System.Linq;
using System.Net;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotvvmWeb.WebApi.Models;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void SignInIsRefusedByTheLicenceServerAndTheExtensionStaysUnlicensed()
        {
            var facade = Host.Run(() => Host.Get().Get<ILicenseFacade>());
            var request = new LicenseRequest(new ClientInfo { EmailAddress = "user@mail.test" }, new NetworkCredential("user@mail.test", "secret"));

            // Sign-in is refused, so the licence check that follows has no token to use and also
            // answers false.
            var signedIn = Host.Run(() => facade.LoginAsync(request));
            var licensed = Host.Run(() => facade.CheckExtensionLicenseAsync(() => null));

            Assert.False(signedIn);
            Assert.False(licensed);
            Assert.False(facade.IsLicensed);
            // The token endpoint must be asked exactly once, by POST, and the refusal must be that
            // request's 403 rather than a failure before any request was sent.
            var tokenRequest = Host.LicenseServer.Requests.Single(r => r.Path.EndsWith("GetAccessToken", System.StringComparison.OrdinalIgnoreCase));
            Assert.Equal("POST", tokenRequest.Method);
            Assert.Equal(403, tokenRequest.StatusCode);
        }
    }
}
