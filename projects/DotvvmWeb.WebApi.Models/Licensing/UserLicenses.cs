/*
 * Wraps a list of per-product license records; the list stays null until assigned.
 */
using System.Collections.Generic;

namespace DotvvmWeb.WebApi.Models.Licensing
{
    public class UserLicenses
    {
        public List<ProductLicenseData> Licenses { get; set; }
    }
}
