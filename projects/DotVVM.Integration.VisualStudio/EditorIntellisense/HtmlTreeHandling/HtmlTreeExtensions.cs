/*
 * Adds helpers over the editor's PropertyDictionary and element tree: get-or-create and set
 * operations that lock on the dictionary so concurrent callers agree on one value, and a
 * depth-first walk whose visitor can prune subtrees.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Html.Tree.Utility;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public static class HtmlTreeExtensions
    {
        public static T GetOrCreateSingletonPropertyEx<T>(this PropertyDictionary properties, object key, Func<T> creator) where T: class
        {
            lock (properties)
            {
                // The creator runs inside the lock and only when the key is absent, so callers
                // going through these helpers invoke it at most once per key.
                if (properties.TryGetProperty(key, out T existing)) return existing;
                var value = creator();
                properties.AddProperty(key, value);
                return value;
            }
        }

        public static T GetOrCreateSingletonPropertyEx<T>(this PropertyDictionary properties, Func<T> creator) where T : class
        {
            // Keys by the type T itself, which is how HtmlTreeHandler is later found via
            // typeof(HtmlTreeHandler).
            return properties.GetOrCreateSingletonPropertyEx(typeof(T), creator);
        }

        public static void SetPropertyEx(this PropertyDictionary properties, object key, object value)
        {
            lock (properties)
            {
                // An existing key is overwritten by writing into the dictionary's private
                // _properties field through reflection, instead of adding the key a second time.
                if (properties.TryGetProperty(key, out object existing))
                {
                    const string propertiesPropertyName = "_properties";
                    var pDictionary = properties.GetType().GetField(propertiesPropertyName, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(properties) as HybridDictionary;

                    pDictionary[key] = value;
                    return;
                }
                properties.AddProperty(key, value);

            }
        }

        /// <summary>
        /// Depth-first walk. When the visitor returns false for a node, that node's children are
        /// skipped (and false returned for it), and the walk goes on with its siblings.
        /// </summary>
        public static bool AcceptEx(this ElementNode element, Func<ElementNode, object?, bool> visitor, object? parameter)
        {
            if (visitor == null || !visitor(element, parameter)) return false;
            foreach (var c in element.Children)
            {
                AcceptEx(c, visitor, parameter);
            }
            return true;
        }
    }
}
