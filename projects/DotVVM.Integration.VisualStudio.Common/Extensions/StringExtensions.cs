/*
 * String helpers for case-insensitive substring search and non-blank checks.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// A match at index 0 still counts as found, so an empty needle is always found.
        /// </summary>
        public static bool ContainsIgnoreCase(this string text, string needle, StringComparison comparison = StringComparison.OrdinalIgnoreCase) => text.IndexOf(needle, comparison) >= 0;

        public static bool IsNotEmptyOrWhiteSpace(this string text) => !string.IsNullOrWhiteSpace(text);
    }
}
