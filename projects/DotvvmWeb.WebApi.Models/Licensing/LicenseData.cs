/*
 * Holds the fields taken from a verified license: its identifier, machine id, email, and issue and
 * expiration dates.
 */
namespace DotvvmWeb.WebApi.Models.Licensing
{
    using System;

    public class LicenseData
    {
        public Guid Guid { get; set; }

        public string MachineId { get; set; }

        public DateTime ExpirationDate { get; set; }

        public DateTime IssueDate { get; set; }

        public string Email { get; set; }
    }
}
