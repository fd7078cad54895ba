/*
 * Turns view-model JSON into a ViewModelInfo tree. ParseInfo deserializes the text and hands each
 * top-level pair to ParsePair, which maps scalars to ViewModelProperty leaves and recurses into
 * arrays and objects to build ObjectViewModelProperty nodes, using JTokenToObject so nested values
 * arrive in the same form as top-level ones. Keys starting with "$" are dropped at every object
 * level, and a node whose key contains "$options" starts hidden and passes that flag to its
 * children.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel
{
    using System.Collections.Generic;
    using DotVVM.Integration.VisualStudio.Common.Extensions;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class ViewModelInfoParser
    {
        /// <summary>
        /// Parses a ViewModel Json string and outputs a ViewModelInfo object.
        /// </summary>
        /// <param name="json">The viewmodel json to parses.</param>
        /// <returns>ViewModelInfo object.</returns>
        public ViewModelInfo ParseInfo(string json)
        {
            var info = new ViewModelInfo();
            // With Json.NET, scalar values arrive as CLR values such as string, long, double or
            // bool, while nested arrays and objects stay JArray and JObject.
            var dictionary = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(json);
            foreach (var keyValuePair in dictionary)
            {
                if (!keyValuePair.Key.StartsWith("$"))
                {
                    var property = ParsePair(keyValuePair);
                    if (property != null)
                    {
                        info.Properties.Add(property);
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Parses a JToken and its key to a matching IViewModelProperty
        /// </summary>
        private IViewModelProperty ParsePair(KeyValuePair<string, dynamic> keyValuePair, bool isHidden = false)
        {
            // The checks run in order and the first matching kind wins; a value of any other kind
            // yields null, which every caller skips.
            if (keyValuePair.Value is string)
            {
                return MapToViewModelProperty(keyValuePair, typeof(string));
            }
            else if (((object)keyValuePair.Value).IsInteger())
            {
                // The type name comes from the runtime value, e.g. a JSON 42 arrives as a long and
                // is shown as Int64.
                return MapToViewModelProperty(keyValuePair, keyValuePair.Value.GetType(), isHidden);
            }
            else if (((object)keyValuePair.Value).IsDecimal())
            {
                return MapToViewModelProperty(keyValuePair, keyValuePair.Value.GetType(), isHidden);
            }
            else if (keyValuePair.Value == null)
            {
                // A JSON null is shown with type Object and the text "null".
                return MapToViewModelProperty(keyValuePair, typeof(object), isHidden);
            }
            else if (keyValuePair.Value is bool)
            {
                return MapToViewModelProperty(keyValuePair, typeof(bool), isHidden);
            }
            else if (keyValuePair.Value is JArray)
            {
                var property = new ObjectViewModelProperty()
                {
                    Name = keyValuePair.Key,
                };

                var index = 0;

                // Items are named by position: [10, "a"] gives children "[0]" (Int64, "10") and
                // "[1]" (String, "a"); the index advances even for items that yield null, so names
                // keep matching array positions.
                foreach (var item in (JArray)keyValuePair.Value)
                {
                    var pair = new KeyValuePair<string, dynamic>($"[{index++}]", JTokenToObject(item));
                    var child = ParsePair(pair);
                    if (child != null)
                    {
                        property.Properties.Add(child);
                    }
                }

                return property;
            }
            else if (keyValuePair.Value is JObject)
            {
                // hide $options
                var isHiddenNode = keyValuePair.Key.Contains("$options");

                // Contains rather than equality, so any key holding "$options" is hidden; at the
                // top level, where keys starting with "$" are already skipped, this means names
                // like "Items$options".
                var property = new ObjectViewModelProperty()
                {
                    Name = keyValuePair.Key,
                    IsVisible = !isHiddenNode,
                };
                foreach (var pair in (JObject)keyValuePair.Value)
                {
                    if (!pair.Key.StartsWith("$"))
                    {
                        var childPair = new KeyValuePair<string, dynamic>(pair.Key, JTokenToObject(pair.Value));
                        var child = ParsePair(childPair, isHiddenNode);
                        if (child != null)
                        {
                            property.Properties.Add(child);
                        }
                    }
                }

                return property;
            }

            return null;
        }

        /// <summary>
        /// Converts JToken to object, but keeps arrays and objects as tokens.
        /// </summary>
        private dynamic JTokenToObject(JToken token)
        {
            // Arrays and objects must stay tokens so the JArray and JObject branches of ParsePair
            // can recognize and recurse into them.
            var type = token.Type;
            switch (type)
            {
                case JTokenType.Array:
                case JTokenType.Object:
                    return token;
            }

            return token.ToObject<dynamic>();
        }

        private ViewModelProperty MapToViewModelProperty(KeyValuePair<string, dynamic> keyValuePair, System.Type type, bool isHidden = false)
        {
            // Value is the ToString text, so true becomes "True" with Type "Boolean", and number
            // formatting follows the current culture.
            var property = new ViewModelProperty
            {
                Name = keyValuePair.Key,
                Type = type.Name,
                IsVisible = !isHidden,
                Value = (string)(keyValuePair.Value?.ToString() ?? "null"),
            };

            return property;
        }
    }
}
