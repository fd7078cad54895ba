/*
 * Holds resources and parent repositories in string-keyed dictionaries. Both are excluded from
 * Json.NET serialization and start out empty, so a new instance has usable dictionaries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.VSShared.Configuration.DTOs
{
    public class ResourceRepositoryDTO
    {
        [JsonIgnore]
        public Dictionary<string, ResourceHierarchyDTO> Resources { get; set; } =
            new Dictionary<string, ResourceHierarchyDTO>();

        [JsonIgnore]
        public Dictionary<string, ResourceRepositoryDTO> Parents { get; set; } =
            new Dictionary<string, ResourceRepositoryDTO>();
    }
}
