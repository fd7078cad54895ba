using System;
using System.Collections.Specialized;
using System.Reflection;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public static class HtmlTreeExtensions
    {
        /// <summary>
        /// Same as <see cref="PropertyDictionary.GetOrCreateSingletonProperty{T}(Func{T})"/>, but with possible object as index (when <see cref="Type"/> is marked final)
        /// </summary>
        /// <typeparam name="T">type of the stored value</typeparam>
        /// <param name="properties">collection</param>
        /// <param name="key">object index for the stored value</param>
        /// <param name="creator">creating method</param>
        /// <returns>resolved or created value</returns>
        public static T GetOrCreateSingletonPropertyEx<T>(this PropertyDictionary properties, object key, Func<T> creator) where T: class
        {
            // The dictionary itself is the lock, so concurrent callers create the value at most
            // once per key.
            lock (properties)
            {
                if (properties.TryGetProperty(key, out T value))
                    return value;
                else
                {
                    value = creator();
                    properties.AddProperty(key, value);
                    return value;
                }
            }
        }

        /// <summary>
        /// Same as <see cref="PropertyDictionary.GetOrCreateSingletonProperty{T}(Func{T})"/>
        /// </summary>
        /// <typeparam name="T">type of the stored value</typeparam>
        /// <param name="properties">collection</param>
        /// <param name="creator">creating method</param>
        /// <returns>resolved or created value</returns>
        public static T GetOrCreateSingletonPropertyEx<T>(this PropertyDictionary properties, Func<T> creator) where T: class => GetOrCreateSingletonPropertyEx(properties, typeof(T), creator);

        /// <summary>
        /// Same as <see cref="PropertyDictionary.SetProperty(Type, object)"/>, but with possible object as index (when <see cref="Type"/> is marked final)
        /// </summary>
        /// <param name="properties">collection</param>
        /// <param name="key">object index for the stored <paramref name="value"/></param>
        /// <param name="value">value to be stored</param>
        public static void SetPropertyEx(this PropertyDictionary properties, object key, object value)
        {
            lock (properties)
            {
                // AddProperty is only used for a new key, so an existing entry is replaced through
                // the private "properties" field by reflection.
                if (properties.TryGetProperty(key, out object _))
                {
                    var propertyDictionaryType = properties.GetType();

                    var propertiesFieldInfo = propertyDictionaryType.GetField("properties", BindingFlags.Instance | BindingFlags.NonPublic);
                    var objectCollection = propertiesFieldInfo.GetValue(properties) as HybridDictionary;

                    objectCollection[key] = value;
                }
                else
                    properties.AddProperty(key, value);
            }
        }

        /// <summary>
        /// Like <see cref="ElementNode.Accept(Func{ElementNode,object,bool})"/> but with parameter, and a declined element skips only its own subtree
        /// </summary>
        /// <param name="visitor">assign method</param>
        /// <param name="parameter">assigned parameter</param>
        /// <returns>false if the visitor declined the element, otherwise true</returns>
        public static bool AcceptEx(this ElementNode element, Func<ElementNode, object, bool> visitor, object parameter)
        {
            // Traversal is depth first; a visitor returning false skips that element's children,
            // and the walk goes on with its siblings.
            if (visitor == null || !visitor(element, parameter))
                return false;

            foreach (var child in element.Children)
                child.AcceptEx(visitor, parameter);

            return true;
        }
    }
}
