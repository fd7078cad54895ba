/*
 * Substring test that ignores case by ordinal comparison unless another comparison is passed; an
 * empty needle matches.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Common.Extensions
{
    internal static class StringExtensions
    {
        public static bool ContainsIgnoreCase(this string text, string needle, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            return text.IndexOf(needle, comparison) >= 0;
        }

    }
}
