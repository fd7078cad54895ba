/*
 * Names metadata sources; Unknown is 0, so it is the default value.
 */
namespace DotvvmWeb.WebApi.Models.Telemetry
{
    public enum ExternalMetadataSourceType
    {
        Unknown,
        Extension,
        Installer
    }
}
