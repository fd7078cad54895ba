/*
 * Names where a feedback report came from, numbered from 1, so zero matches no member.
 */
namespace DotvvmWeb.WebApi.Models.Enums
{
    public enum FeedbackReportSourceType
    {
        Extension = 1,
        Documentation = 2,
        Sample = 3
    }
}
