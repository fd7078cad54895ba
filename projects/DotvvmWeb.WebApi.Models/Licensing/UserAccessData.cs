/*
 * Pairs a user's email address with an access token string.
 */
namespace DotvvmWeb.WebApi.Models.Licensing
{
    public class UserAccessData
    {
        public string Email { get; set; }

        public string AccessToken { get; set; }
    }
}
