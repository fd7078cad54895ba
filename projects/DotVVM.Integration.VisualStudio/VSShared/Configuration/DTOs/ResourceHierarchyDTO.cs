/*
 * Data shapes for resources read from a serialized DotVVM configuration, which
 * DotvvmConfigurationDeserializer maps into framework resource objects.
 */
using System.Collections.Generic;
using DotVVM.Framework.ResourceManagement;

namespace DotVVM.Integration.VisualStudio.VSShared.Configuration.DTOs
{
    public class ResourceHierarchyDTO
    {
        public ResourceRenderPosition RenderPosition { get; set; }


        public ResourceLocationHierarchyDTO Location { get; set; }

        public ResourceLocationFallbackDTO LocationFallback { get; set; }

        public string MimeType { get; set; }

        public bool VerifyResourceIntegrity { get; set; }

        public string IntegrityHash { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// Defaults to an empty array, so a resource whose JSON omits dependencies does not carry
        /// null into the mapped resource.
        /// </summary>
        public string[] Dependencies { get; set; } = new string[]{};
    }

    public class ResourceLocationFallbackDTO
    {
        /// <summary>
        /// Defaults to an empty list because the deserializer runs Select over it, and a JSON
        /// fallback without alternatives would otherwise be null.
        /// </summary>
        public List<ResourceLocationHierarchyDTO> AlternativeLocations { get; set; } = new List<ResourceLocationHierarchyDTO>();
        public string JavascriptCondition { get; set; }
    }
}
