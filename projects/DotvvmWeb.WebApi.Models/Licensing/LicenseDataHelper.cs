/*
 * Turns raw license JSON into LicenseData: it deserializes a LicenseInfo, checks the DSA signature
 * through EncryptionUtils.Verify, then splits the signed Data text on semicolons into five fields.
 * TryParseLicenseInfo runs the same path and reports any failure as false.
 */
using Newtonsoft.Json;
using System;
using System.Security;

namespace DotvvmWeb.WebApi.Models.Licensing
{
    public class LicenseDataHelper
    {
        public LicenseData ParseLicenseInfo(string rawData)
        {
            LicenseData info = new LicenseData();

            if (rawData == null)
            {
                throw new ArgumentNullException("rawData");
            }

            LicenseInfo lic = JsonConvert.DeserializeObject<LicenseInfo>(rawData);

            if (!EncryptionUtils.Verify(lic.Data, lic.Signature))
            {
                throw new SecurityException("The license is not valid!");
            }
            
            // Only signed text is parsed, in the order
            // guid;issueDate;machineId;expirationDate;email, so a semicolon inside any field
            // changes the count and fails.
            var parts = lic.Data.Split(';');

            if (parts.Length != 5)
            {
                throw new DotvvmLicenseException("The license is not valid! Make sure your system time is correct!");
            }

            info.Guid = new Guid(parts[0]);
            info.MachineId = parts[2];
            info.Email = parts[4];
            // DateTime.Parse uses the current culture, so the date texts must be in a form it
            // accepts.
            info.IssueDate = DateTime.Parse(parts[1]);
            info.ExpirationDate = DateTime.Parse(parts[3]);

            return info;
        }

        public bool TryParseLicenseInfo(string rawData, out LicenseData data)
        {
            try
            {
                data = ParseLicenseInfo(rawData);
            }
            catch
            {
                // Any exception, from JSON, signature, field count or parsing, ends here with data
                // null.
                data = null;
                return false;
            }

            return true;
        }
    }
}
