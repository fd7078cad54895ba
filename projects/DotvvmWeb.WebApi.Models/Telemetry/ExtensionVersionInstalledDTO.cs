/*
 * Records an extension upgrade for a user: new and old version texts, the release channel, where
 * the metadata came from, and when it was created.
 */
using DotvvmWeb.WebApi.Models.Enums;
using System;

namespace DotvvmWeb.WebApi.Models.Telemetry
{
    public class ExtensionVersionInstalledDTO
    {
        public string Email { get; set; }
        public string NewVersion { get; set; }
        public string OldVersion { get; set; }
        public ExtensionType Type { get; set; }
        public ExternalMetadataSourceType MetadataSource { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
