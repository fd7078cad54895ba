/*
 * Reports one product's license state: its id and name, status, an optional expiration date, and
 * flags for whether a trial, purchase or renewal is possible.
 */
using System;
using DotvvmWeb.WebApi.Models.Enums;

namespace DotvvmWeb.WebApi.Models.Licensing
{
    public class LicenseStatusDTO
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public DotvvmWeb.WebApi.Models.Enums.LicenseStatusType Status { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public bool CanRequestTrial { get; set; }
        public bool CanPurchase { get; set; }
        public bool CanRenew { get; set; }
    }
}
