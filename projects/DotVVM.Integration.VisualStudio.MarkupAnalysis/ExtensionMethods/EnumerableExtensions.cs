using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods
{
    /// <summary>
    /// Both helpers return "" for a null sequence. Elements are converted with ToString, and null
    /// elements add nothing.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Performs a string.Concat on the enumerable. Returns an empty string if null.
        /// </summary>
        public static string StringConcat<T>(this IEnumerable<T> strings) =>
            strings != null ? string.Concat(strings) : "";

        /// <summary>
        /// Performs a string.Join on the enumerable. Returns an empty string if null.
        /// </summary>
        public static string StringJoin<T>(this IEnumerable<T> strings, string separator) =>
            strings != null ? string.Join(separator, strings) : "";
    }
}
