/*
 * Wraps a ClientInfo for a login request and can copy a NetworkCredential into it.
 */
using DotvvmWeb.WebApi.Models;
using System.Net;

namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    public class LicenseRequest
    {
        public ClientInfo ClientInfo { get; set; }

        public LicenseRequest(ClientInfo clientInfo)
        {
            ClientInfo = clientInfo;
        }

        public LicenseRequest(ClientInfo clientInfo, NetworkCredential credentials)
        {
            ClientInfo = clientInfo;
            SetCredentials(credentials);
        }

        public void SetCredentials(NetworkCredential credentials)
        {
            // A null credential leaves ClientInfo untouched, and a non-null one overwrites
            // Password, EmailAddress and Domain, even with empty values.
            if (credentials != null)
            {
                ClientInfo.Password = credentials.Password;
                // The credential's UserName is stored as the email address.
                ClientInfo.EmailAddress = credentials.UserName;
                ClientInfo.Domain = credentials.Domain;
            }
        }
    }
}
