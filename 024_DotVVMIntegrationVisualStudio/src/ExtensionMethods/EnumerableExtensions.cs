/*
 * Filters objects by the ContentTypeAttribute on their runtime class. One method keeps those whose
 * attribute names the given content type, the other keeps the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.Utilities;

#pragma warning disable 618

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> WhereContentTypeAttribute<T>(this IEnumerable<T> collection, string contentType) where T : class
        {
            // Matching uses the runtime type, not T, includes inherited attributes and ignores
            // case, so "DotHTML" matches "dothtml".
            return collection.Where(w => w.GetType().GetCustomAttributes<ContentTypeAttribute>(true).Any(any => any.ContentTypes.Equals(contentType, StringComparison.OrdinalIgnoreCase)));
        }

        public static IEnumerable<T> WhereContentTypeAttributeNot<T>(this IEnumerable<T> collection, string contentType) where T : class
        {
            // Objects with no ContentTypeAttribute at all also pass this filter.
            return collection.Where(w => !w.GetType().GetCustomAttributes<ContentTypeAttribute>(true).Any(any => any.ContentTypes.Equals(contentType, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
#pragma warning restore
