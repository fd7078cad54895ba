/*
 * Holds a license as signed data text with its signature; LicenseDataHelper deserializes raw JSON
 * into this and verifies Data against Signature.
 */
namespace DotvvmWeb.WebApi.Models
{
    public class LicenseInfo
    {
        public string Signature { get; set; }

        public string Data { get; set; }

        public string IsValid { get; set; }

        public string ErrorMessage { get; set; }
    }
}
