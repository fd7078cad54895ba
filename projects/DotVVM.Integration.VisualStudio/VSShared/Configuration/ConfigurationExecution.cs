/*
 * Turns DotVVM configuration JSON into the shapes used at design time. FreezableListFixer rebuilds
 * a token tree, replacing typed list, set and dictionary wrapper objects with plain arrays and
 * objects while recursing through every level. The two converters only read:
 * DesignTimeExtensionParameterConverter builds a DesignTimeExtensionParameter and hands its
 * ParameterType to the same serializer, where ConfigurationTypeDescriptorConverter can build a
 * ConfigurationTypeDescriptor. Writing with either converter throws.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Reflection;
using DotVVM.Framework;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;
using EnvDTE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.VSShared.Configuration
{
    public class FreezableListFixer
    {
        /// <summary>
        /// Recursive; e.g.
        /// {"$type":"DotVVM.Framework.Configuration.FreezableList`1[...]","$values":[1,2]} becomes
        /// [1,2], and a dictionary wrapper {"$type":"...FreezableDictionary`2[...]","a":1} becomes
        /// {"a":1}.
        /// </summary>
        public static JToken Fix(JToken token)
        {
            if (token is JArray array)
            {
                // Arrays are rebuilt element by element, so wrappers nested inside arrays are also
                // unwrapped.
                return new JArray(from a in array select Fix(a));
            }
            else if (token is JObject obj)
            {
                // Only a string-valued "$type" is examined; an object with any other "$type" falls
                // through and is copied whole.
                if (obj.Property("$type") is JProperty type && type.Value.Type == JTokenType.String)
                {
                    var str = type.Value.Value<string>();
                    // StartsWith matches the generic name whatever type arguments follow the
                    // backtick suffix.
                    if (str.StartsWith("DotVVM.Framework.Configuration.FreezableList`1")
                        || str.StartsWith("DotVVM.Framework.Configuration.FreezableSet`1"))
                    {
                        // List and set wrappers are replaced by their "$values" array, fixed recursively.
                        return Fix(obj.Property("$values").Value);
                    }
                    else if (str.StartsWith("DotVVM.Framework.Configuration.FreezableDictionary`2"))
                    {
                        // Dictionary wrappers are replaced by a plain object holding their entries,
                        // with each value fixed recursively.
                        return new JObject((from p in obj.Properties() where p.Name != "$type" select new JProperty(p.Name, Fix(p.Value))).Cast<object>().ToArray());
                    }
                }
                // Ordinary objects keep all their properties, including "$type", with each value
                // fixed.
                return new JObject((from p in obj.Properties() select new JProperty(p.Name, Fix(p.Value))).Cast<object>().ToArray());
            }
            // Strings, numbers, booleans and nulls come back unchanged.
            return token;
        }
    }

    public class DesignTimeExtensionParameterConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new Common.Exceptions.NotImplementedDotvvmFunctionException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            // Inherit is parsed from its string form, so "True" and "false" are both accepted.
            var identifier = jObject["Identifier"].ToString();

            var inherit = bool.Parse(jObject["Inherit"].ToString());
            // Deserializing with the caller's serializer lets any ITypeDescriptor converter
            // registered on it build the descriptor.
            var parameterDescriptor = serializer.Deserialize<ITypeDescriptor>(jObject["ParameterType"].CreateReader());

            return new DesignTimeExtensionParameter(identifier, parameterDescriptor, inherit);
        }

        public override bool CanConvert(Type objectType)
        {
            // True when the requested type is BindingExtensionParameter or one of its base types
            // or interfaces, object included.
            return objectType.IsAssignableFrom(typeof(BindingExtensionParameter));
        }
    }

    public class ConfigurationTypeDescriptorConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new Common.Exceptions.NotImplementedDotvvmFunctionException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            // A missing field yields null through the null-conditional access instead of throwing.
            var name = jObject["Name"]?.ToString();
            var nspace = jObject["Namespace"]?.ToString();
            var assembly = jObject["Assembly"]?.ToString();
            var fullName = jObject["FullName"]?.ToString();

            return new ConfigurationTypeDescriptor(name, nspace, assembly, fullName);
        }

        public override bool CanConvert(Type objectType)
        {
            // True for ITypeDescriptor itself and for object, the types ITypeDescriptor can be
            // assigned to.
            return objectType.IsAssignableFrom(typeof(ITypeDescriptor));
        }
    }
}
