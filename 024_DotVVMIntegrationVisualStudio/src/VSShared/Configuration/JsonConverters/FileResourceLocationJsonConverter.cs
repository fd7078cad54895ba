/*
 * Json.NET converter for reading only: it rebuilds a FileResourceLocation from the FilePath
 * property of a JSON object, and writing throws NotSupportedException.
 */
using System;
using DotVVM.Framework.ResourceManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.VSShared.Configuration.JsonConverters
{
    public class FileResourceLocationJsonConverter
        : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var obj = JObject.Load(reader);
            // The whole object is loaded, which leaves the reader past it; every property other
            // than FilePath is ignored.
            return new FileResourceLocation(obj["FilePath"].ToString());
        }

        public override bool CanConvert(Type objectType)
        {
            var foo = typeof(FileResourceLocation) == objectType;
            return foo;
        }
    }
}
