/*
 * Filters objects by the ContentTypeAttribute on their runtime type, including inherited
 * attributes, with a case-insensitive match on the whole ContentTypes string.
 */
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> WhereContentTypeAttribute<T>(this IEnumerable<T> collection, string contentType) where T : class
        {
            // An element with no matching attribute is dropped here, and the same element is kept
            // by WhereContentTypeAttributeNot.
            return collection.Where(w => w.GetType()
                    .GetCustomAttributes<ContentTypeAttribute>(true)
                            .Any(any => any.ContentTypes.Equals(contentType, StringComparison.OrdinalIgnoreCase)));
        }

        public static IEnumerable<T> WhereContentTypeAttributeNot<T>(this IEnumerable<T> collection, string contentType) where T : class
        {
            // This is the exact complement of WhereContentTypeAttribute, so the two filters split
            // any collection without overlap.
            return collection.Where(w => !w.GetType()
                        .GetCustomAttributes<ContentTypeAttribute>(true)
                                .Any(any => any.ContentTypes.Equals(contentType, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
