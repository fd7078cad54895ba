/*
 * Carries a client's identity and environment as plain strings: sign-in credentials, domain, a
 * machine identifier hash, and Visual Studio, Windows and extension version texts.
 */
namespace DotvvmWeb.WebApi.Models
{
    public class ClientInfo
    {
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string MachineIdHash { get; set; }
        public string VisualStudioVersion { get; set; }
        public string WindowsVersion { get; set; }
        public string ExtensionVersion { get; set; }
    }
}
