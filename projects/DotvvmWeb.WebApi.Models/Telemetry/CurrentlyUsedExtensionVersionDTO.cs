/*
 * Records which extension version and release channel a user, identified by email, is running,
 * with a creation timestamp.
 */
using DotvvmWeb.WebApi.Models.Enums;
using System;

namespace DotvvmWeb.WebApi.Models.Telemetry
{
    public class CurrentlyUsedExtensionVersionDTO
    {
        public string Email { get; set; }
        public string Version { get; set; }
        public ExtensionType Type { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
