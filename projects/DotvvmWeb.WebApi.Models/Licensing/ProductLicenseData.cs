/*
 * Describes one licensed product by id, name and namespace, with its license expiration date.
 */
using System;

namespace DotvvmWeb.WebApi.Models.Licensing
{
    public class ProductLicenseData
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Namespace { get; set; }

        public DateTime ExpirationDate { get; set; }
    }
}
