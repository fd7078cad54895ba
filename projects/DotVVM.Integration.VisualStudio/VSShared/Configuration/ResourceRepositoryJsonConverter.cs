/*
 * Reads the resources section of a DotVVM configuration JSON into a ResourceRepositoryDTO. The
 * JSON is an object of groups, and each group is an object that maps resource names to
 * definitions. All groups are flattened into one Resources dictionary. Each definition is
 * deserialized separately through the calling serializer, so one bad entry is logged and skipped.
 * Writing is not supported.
 */
using System;
using DotVVM.Framework.ResourceManagement;
using DotVVM.Integration.VisualStudio.VSShared.Configuration.DTOs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DotVVM.Integration.VisualStudio.Compiler;

namespace DotVVM.Integration.VisualStudio.VSShared.Configuration
{
    public class ResourceRepositoryJsonConverter : JsonConverter
    {
        private readonly ICompilerLogger compilerLogger;

        public ResourceRepositoryJsonConverter(ICompilerLogger compilerLogger)
        {
            this.compilerLogger = compilerLogger;
        }
        private static string[]
            resourceTypeAliases = new[]
            {
                "scripts", 
                "stylesheets", 
                "null"
            };
        
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ResourceRepositoryDTO);
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);

            // When Json.NET supplies an existing DTO, entries are added to it instead of to a new
            // one.
            var repo = existingValue as ResourceRepositoryDTO ?? new ResourceRepositoryDTO();
            foreach (var item in json)
            {
              
                // Group names are discarded. A group value that is not an object fails this cast,
                // and that failure is not caught here, so it ends the whole read.
                DeserializeResources((JObject)item.Value, typeof(ResourceHierarchyDTO), serializer, repo);
              
            }

            return repo;
        }

        private void DeserializeResources(JObject jobj, Type resourceType, JsonSerializer serializer, ResourceRepositoryDTO repo)
        {
            foreach (var item in jobj)
            {
                try
                {
                    // Uses the caller's serializer, so its settings and converters also apply to
                    // each resource definition.
                    var resource = (ResourceHierarchyDTO)serializer.Deserialize(item.Value.CreateReader(), resourceType);
                    // The indexer overwrites, so a name that repeats across groups keeps the later
                    // definition. For example, "a" under "scripts" and then under "stylesheets"
                    // keeps the stylesheet entry.
                    repo.Resources[item.Key] = resource;
                }
                catch (Exception e)
                {
                    compilerLogger.LogDebug($"{this.GetType().Name}: Could not deserialize recource: {resourceType.FullName}.\n{e.Message}\n{e.StackTrace}");
                }
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new InvalidOperationException("Serializing is not supported inside of deserializer");
    }
}
