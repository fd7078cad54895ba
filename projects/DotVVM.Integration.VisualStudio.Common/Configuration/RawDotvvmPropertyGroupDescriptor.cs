/*
 * Holds a property group's description as read through Newtonsoft.Json, with keys set by the
 * JsonProperty attributes and type names kept as strings.
 */
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Common.Configuration
{
    /// <summary>
    /// The Deserialized form of DotvvmPropertyGroupDescriptor.
    /// </summary>
    public class RawDotvvmPropertyGroupDescriptor
    {
        public string Name { get; set; }

        [JsonProperty("prefix")]
        public string Prefix { get; set; }

        /// <summary>
        /// Read as its own key beside Prefix, so the single prefix and the array are filled
        /// independently.
        /// </summary>
        [JsonProperty("prefixes")]
        public string[] Prefixes { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("fromCapability")]
        public string FromCapability { get; set; }
    }
}
