using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotvvmWeb.WebApi.Models.Enums;
using DotvvmWeb.WebApi.Models.Licensing;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Common.Tests
{
    public class LicenseStorageTests
    {
        /// <summary>
        /// Expiration is a UTC time with nonzero seconds, so a stored date that loses its time or
        /// shifts by the local offset fails the comparison.
        /// </summary>
        private static readonly DateTime Expiration = new DateTime(2031, 5, 6, 7, 8, 9, DateTimeKind.Utc);

        public LicenseStorageTests()
        {
            // Touching Root runs the TestEnvironment static constructor. That constructor
            // redirects the profile and writes the API configuration before LicenseStorage
            // resolves any path.
            Assert.NotNull(TestEnvironment.Root);
        }

        private static LicenseStorage StoreAll()
        {
            var storage = new LicenseStorage();
            storage.StoreApiAccessData(new ApiAccessData
            {
                Email = "user@mail.test",
                AccessTokenData = new AccessTokenData { AccessToken = "token-4711", ExpirationDate = Expiration }
            });
            storage.StoreUserLicenseInformation(new UserLicenses
            {
                Licenses = new List<ProductLicenseData> { new ProductLicenseData { Id = 3, Name = "Pack-licence", ExpirationDate = Expiration } }
            });
            storage.StoreUserLicenseStatuses(new[] { new LicenseStatusDTO { ProductId = 3, ProductName = "Pack-status", Status = LicenseStatusType.TrialExpired, CanRequestTrial = true } });
            return storage;
        }

        [Fact]
        public async Task TokenLicencesAndStatusesAreReadBackButUnreadableOnDisk()
        {
            var storage = StoreAll();
            var paths = TestEnvironment.Paths;

            var access = await storage.GetApiAccessDataAsync();
            Assert.Equal("user@mail.test", access.Email);
            Assert.Equal("token-4711", access.AccessTokenData.AccessToken);
            // ToUniversalTime makes the check independent of the DateTimeKind the stored date
            // comes back with.
            Assert.Equal(Expiration, access.AccessTokenData.ExpirationDate.ToUniversalTime());
            var licence = Assert.Single((await storage.GetUserLicenseInformationAsync()).Licenses);
            Assert.Equal(3, licence.Id);
            Assert.Equal("Pack-licence", licence.Name);
            var status = Assert.Single(await storage.GetUserLicenseStatusInformationAsync());
            Assert.Equal("Pack-status", status.ProductName);
            Assert.Equal(LicenseStatusType.TrialExpired, status.Status);
            Assert.Equal("user@mail.test", await new LicenseUserNameProvider().GetUsernameAsync(paths.AccessTokenFilePath));

            // No secret may show up in its file as UTF-8 text, as UTF-16 text, or as Base64 of its
            // UTF-8 bytes. The '=' padding is trimmed because the secret can sit inside a longer
            // Base64 run with no padding after it.
            foreach (var (path, secret) in new[]
            {
                (paths.AccessTokenFilePath, "token-4711"), (paths.AccessTokenFilePath, "user@mail.test"),
                (paths.LicenseFilePath, "Pack-licence"), (paths.LicenseStatusFilePath, "Pack-status")
            })
            {
                var bytes = File.ReadAllBytes(path);
                // The files must lie under the temp root, so these assertions never touch a real
                // profile.
                Assert.StartsWith(TestEnvironment.Root, path);
                Assert.DoesNotContain(secret, Encoding.UTF8.GetString(bytes));
                Assert.DoesNotContain(secret, Encoding.Unicode.GetString(bytes));
                Assert.DoesNotContain(Convert.ToBase64String(Encoding.UTF8.GetBytes(secret)).TrimEnd('='), Encoding.ASCII.GetString(bytes));
            }
        }

        [Fact]
        public async Task CleanDropsTokenAndLicencesButKeepsStatuses()
        {
            var storage = StoreAll();

            storage.Clean();

            Assert.Null(await storage.GetApiAccessDataAsync());
            Assert.Null(await storage.GetUserLicenseInformationAsync());
            // Clean keeps the licence statuses, so exactly the one stored status is still there.
            Assert.Equal("Pack-status", Assert.Single(await storage.GetUserLicenseStatusInformationAsync()).ProductName);
            Assert.Null(await new LicenseUserNameProvider().GetUsernameAsync(TestEnvironment.Paths.AccessTokenFilePath));
        }

        [Fact]
        public async Task ADamagedTokenFileFailsToLoadAndGivesNoUserName()
        {
            var storage = StoreAll();
            var path = TestEnvironment.Paths.AccessTokenFilePath;
            var bytes = File.ReadAllBytes(path);
            // Flipping one byte in the middle corrupts the protected content. Loading must then
            // throw a CryptographicException, while the user-name provider gives null instead of
            // throwing.
            bytes[bytes.Length / 2] ^= 0xFF;
            File.WriteAllBytes(path, bytes);

            await Assert.ThrowsAnyAsync<CryptographicException>(() => storage.GetApiAccessDataAsync());
            Assert.Null(await new LicenseUserNameProvider().GetUsernameAsync(path));
        }
    }
}
