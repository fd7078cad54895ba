/*
 * Pairs an access token string with the date and time it expires.
 */
using System;

namespace DotvvmWeb.WebApi.Models.Licensing
{
    public class AccessTokenData
    {
        public string AccessToken { get; set; }

        public DateTime ExpirationDate { get; set; }
    }
}
