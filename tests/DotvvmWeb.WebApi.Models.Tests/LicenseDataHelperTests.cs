using System;
using DotvvmWeb.WebApi.Models.Licensing;
using Newtonsoft.Json;
using Xunit;

namespace DotvvmWeb.WebApi.Models.Tests
{
    public class LicenseDataHelperTests
    {
        /// <summary>
        /// A licence in the form the parser reads. The signature is not the maker's, and the
        /// maker's public key is not part of the build, so the check has to refuse it.
        /// </summary>
        private static string CreateLicence()
        {
            var data = string.Join(";", Guid.NewGuid(), "2024-01-01", "machine-1", "2099-12-31", "user@example.com");
            return JsonConvert.SerializeObject(new LicenseInfo
            {
                Data = data,
                Signature = Convert.ToBase64String(new byte[40]),
                IsValid = "true"
            });
        }

        [Fact]
        public void LicenceIsRefusedWithoutValidSignature()
        {
            var helper = new LicenseDataHelper();
            var licence = CreateLicence();

            Assert.False(helper.TryParseLicenseInfo(licence, out var data));
            Assert.Null(data);
            Assert.ThrowsAny<Exception>(() => helper.ParseLicenseInfo(licence));
        }
    }
}
