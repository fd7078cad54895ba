/*
 * Holds one control property's description as read through Newtonsoft.Json. Each JsonProperty
 * attribute names the key that fills its property, and types are kept as plain strings rather than
 * resolved types.
 */
using System;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Common.Configuration
{
    public class RawDotvvmPropertyDescriptor
    {
        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft.Json matches this property by its member
        /// name.
        /// </summary>
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Nullable, so a missing or null key stays null instead of becoming the enum's default
        /// value.
        /// </summary>
        [JsonProperty("mappingMode")]
        public MappingMode? MappingMode { get; set; }

        [JsonProperty("isValueInherited")]
        public bool IsValueInherited { get; set; }

        [JsonProperty("required")]
        public bool Required { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("isCompileTimeOnly")]
        public bool IsCompileTimeOnly { get; set; }

        [JsonProperty("fromCapability")]
        public string FromCapabilityType { get; set; }

        [JsonProperty("dataContextChange")]
        public DataContextChangeAttribute[] DataContextChange { get; set; }

        [JsonProperty("dataContextManipulation")]
        public DataContextStackManipulationAttribute DataContextManipulation { get; set; }
    }
}
