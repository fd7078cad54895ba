using System;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods
{
    /// <summary>
    /// Both helpers change only the first character and use invariant-culture casing.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Makes first char of the string upper. Throws ArgumentException if string is null or empty.
        /// </summary>
        public static string FirstCharToUpper(this string input) =>
            string.IsNullOrEmpty(input) ? throw new ArgumentException($"Argument {nameof(input)} is null or empty.") : input.First().ToString().ToUpperInvariant() + input.Substring(1);

        /// <summary>
        /// Returns the input string with the first character converted to lowercase
        /// </summary>
        public static string ToSnakeCase(this string name)
        {
            // Null or empty input returns empty here, whereas FirstCharToUpper throws.
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            // Only the first character is lowered, e.g. "FirstName" becomes "firstName".
            return string.Format("{0}{1}", char.ToLowerInvariant(name[0]), name.Substring(1));
        }
    }
}
