/*
 * Wraps String.Concat and String.Join so that a null sequence yields an empty string instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Each element is turned into text with ToString, and null elements add nothing, so { "a",
        /// null, "b" } gives "ab".
        /// </summary>
        public static string StringConcat<T>(this IEnumerable<T> strings)
        {
            return strings == null ? "" : String.Concat(strings);
        }

        public static string StringJoin<T>(this IEnumerable<T> strings, string separator)
        {
            return strings == null ? "" : String.Join(separator, strings);
        }
    }
}
