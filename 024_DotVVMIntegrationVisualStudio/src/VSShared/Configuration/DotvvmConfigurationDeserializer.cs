/*
 * Turns a JSON object into a DotvvmConfiguration with one Json.NET serializer that is built in the
 * constructor and reused by every Deserialize call. That serializer honours type names embedded in
 * objects and maps FileResourceLocation through its own converter.
 */
using System;
using DotVVM.Framework.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using DotVVM.Integration.VisualStudio.VSShared.Configuration.JsonConverters;

namespace DotVVM.Integration.VisualStudio.VSShared.Configuration
{
    public class DotvvmConfigurationDeserializer
    {
        private readonly JsonSerializer settings;

        public DotvvmConfigurationDeserializer()
        {
            settings = CreateSettings();
        }

        public event Action<object, ErrorEventArgs> Error;

        public DotvvmConfiguration Deserialize(JObject json)
        {
            return json.ToObject<DotvvmConfiguration>(settings);
        }

        private JsonSerializer CreateSettings()
        {
            var settings = new JsonSerializer();
            settings.Error += (sender, args) =>
            {
                Error?.Invoke(sender, args);
                // An error reaches only the subscribers of Error and is then marked handled, so
                // deserialization goes on past the failing member instead of throwing.
                args.ErrorContext.Handled = true;
            };
            settings.TypeNameHandling = TypeNameHandling.Objects;
            settings.Converters.Add(new FileResourceLocationJsonConverter());
            return settings;
        }
    }
}
