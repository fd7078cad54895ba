/*
 * Enumerates license states from 1 to 7: no license, or a trial or commercial license that is
 * active, expired, or expired before a reset.
 */
namespace DotvvmWeb.WebApi.Models.Enums
{
    public enum LicenseStatusType
    {
        NoLicense = 1,
        TrialActive = 2,
        TrialExpired = 3,
        TrialExpiredBeforeReset = 4,
        CommercialActive = 5,
        CommercialExpired = 6,
        CommercialExpiredBeforeReset = 7
    }
}
