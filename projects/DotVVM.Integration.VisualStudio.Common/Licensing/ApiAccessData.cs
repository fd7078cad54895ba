using DotvvmWeb.WebApi.Models.Licensing;

namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    /// <summary>
    /// What the protected token file holds: the signed-in e-mail and the token the server issued for it.
    /// </summary>
    public class ApiAccessData
    {
        public string Email { get; set; }

        public AccessTokenData AccessTokenData { get; set; }
    }
}
