/*
 * Small helpers: an eager ForEach over any sequence, and ConcatUrls, which joins URL segments with
 * one slash between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DotVVM.Integration.VisualStudio.Configuration;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    public static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (var item in collection)
                action(item);
        }

        /// <summary>
        /// Each segment is trimmed of slashes at both ends and followed by one slash, and the final
        /// slash is removed unless the last segment ended with one. So ("a/", "/b") gives a/b,
        /// while ("a", "api/") gives a/api/. A null segment adds only a slash, and fewer than two
        /// segments throws.
        /// </summary>
        public static string ConcatUrls(params string[] urls)
        {
            StringBuilder sb = new StringBuilder();

            if (urls.Length < 2)
            {
                throw new ArgumentException("Argument urls has to contain at least 2 urls.");
            }

            urls.ForEach(f =>
            {
                sb.Append(f?.Trim('/'));
                sb.Append("/");
            });


            if (urls.Last()?.EndsWith("/") == false)
                sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }
    }
}
