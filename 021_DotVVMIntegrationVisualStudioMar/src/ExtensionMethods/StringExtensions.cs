/*
 * Changes the case of only the first character of a string and leaves the rest as it is.
 */
using System;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods
{
    public static class StringExtensions
    {
        /// <summary>
        /// Null or empty input throws, and ToUpper follows the current culture, so "abc" becomes
        /// "Abc".
        /// </summary>
        public static string FirstCharToUpper(this string input)
        {
            if (string.IsNullOrEmpty(input))
                throw new ArgumentException($"Argument {nameof(input)} is null or empty.");

            return $"{input.First().ToString().ToUpper()}{input.Substring(1)}";
        }

        /// <summary>
        /// Only the first character is lowercased, so "MyName" becomes "myName", and null or empty
        /// input gives an empty string.
        /// </summary>
        public static string ToSnakeCase(this string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            return $"{char.ToLower(name[0])}{name.Substring(1)}";
        }
    }
}
