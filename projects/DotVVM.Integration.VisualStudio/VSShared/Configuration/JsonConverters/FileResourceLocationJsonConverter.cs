/*
 * Turns a JSON object into a file-based resource location for a Newtonsoft.Json serializer;
 * reading loads the whole object, then builds the location from one property.
 */
using System;
using DotVVM.Framework.ResourceManagement;
using DotVVM.Framework.ViewModel.Serialization;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace DotVVM.Integration.VisualStudio.VSShared.Configuration.JsonConverters
{
    /// <summary>
    /// Builds a FileResourceLocation from the object's FilePath property only. Writing is not
    /// supported.
    /// </summary>
    public class FileResourceLocationJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedDotvvmFunctionException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading consumes the entire object from the reader, so extra properties are skipped;
            // a token that is not an object makes Load throw.
            var obj = JObject.Load(reader);
            // Throws NullReferenceException when FilePath is absent.
            string filepath = obj[nameof(FileResourceLocation.FilePath)].ToString();
            return new FileResourceLocation(filepath);
        }

        public override bool CanConvert(Type objectType)
        {
            // Exact type equality, so types derived from FileResourceLocation are not handled by
            // this converter.
            return typeof(FileResourceLocation) == objectType;
        }
    }
}
