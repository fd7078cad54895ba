/*
 * Holds one property description as deserialized by System.Text.Json, mapping camelCase JSON keys
 * onto properties with no logic of its own. Name has no JsonPropertyName, so its key comes from
 * the serializer's naming policy, or is "Name" itself by default. Type and FromCapabilityType stay
 * plain strings, and a missing mappingMode key leaves MappingMode null.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using System.Text.Json.Serialization;

namespace DotVVM.Integration.VisualStudio.Common.Configuration
{
    public class RawDotvvmPropertyDescriptor
    {
        public string Name { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("mappingMode")]
        public MappingMode? MappingMode { get; set; }

        [JsonPropertyName("isValueInherited")]
        public bool IsValueInherited { get; set; }

        [JsonPropertyName("required")]
        public bool Required { get; set; }

        [JsonPropertyName("isActive")]
        public bool IsActive { get; set; }

        [JsonPropertyName("isCompileTimeOnly")]
        public bool IsCompileTimeOnly { get; set; }

        [JsonPropertyName("fromCapability")]
        public string FromCapabilityType { get; set; }

        [JsonPropertyName("dataContextChange")]
        public DataContextChangeAttribute[] DataContextChange { get; set; }

        [JsonPropertyName("dataContextManipulation")]
        public DataContextStackManipulationAttribute DataContextManipulation { get; set; }
    }

}
