/*
 * Groups HTTP header items for display: each named category in a fixed table takes the headers
 * whose keys it lists, and whatever no category claims ends up in a final "Other" group. The list
 * passed in is consumed along the way.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.Http
{
    using System.Collections.Generic;
    using System.Linq;
    using DotVVM.Framework.Diagnostics.Models;

    internal class HttpHeaderCategorizer
    {
        /// <summary>
        /// Category name to header names; keys are matched exactly and case-sensitively, so
        /// "accept" would not join Content Negotiation.
        /// </summary>
        private readonly Dictionary<string, string[]> categories = new Dictionary<string, string[]>
        {
            {
                "Content Negotiation", new string[]
                {
                    "Accept",
                    "Accept-Charset",
                    "Accept-Encoding",
                    "Accept-Language"
                }
            },
            {
                "Connection Management", new string[]
                {
                    "Connection",
                    "Keep-Alive"
                }
            },
            {
                "Cookies", new string[]
                {
                    "Cookie",
                    "Set-Cookie"
                }
            },
            {
                "Message Body", new string[]
                {
                    "Content-Length",
                    "Content-Type",
                    "Content-Encoding",
                    "Content-Language",
                    "Content-Location"
                }
            },
            {
                "Request Context", new string[]
                {
                    "From",
                    "Host",
                    "Referer",
                    "User-Agent"
                }
            },
            {
                "Transfer Encoding", new string[]
                {
                    "Transfer-Encoding",
                    "TE",
                    "Trailer"
                }
            },
            {
                "Redirect", new string[]
                {
                    "Location"
                }
            },
            {
                "Caching", new string[]
                {
                    "Age",
                    "Cache-Control",
                    "Expires",
                    "Pragma",
                    "Warning"
                }
            },
        };

        /// <summary>
        /// Mutates the caller's list: matched headers are removed and the remainder becomes the
        /// Other category itself. Example: Accept, Host, X-Trace yields Content Negotiation
        /// [Accept], Request Context [Host], Other [X-Trace].
        /// </summary>
        public IEnumerable<HttpHeaderCategory> SortToCategories(List<HttpHeaderItem> headers)
        {
            IList<HttpHeaderCategory> viewCategories = new List<HttpHeaderCategory>();
            foreach (var pair in categories)
            {
                var filteredHeaders = headers.Where(h => pair.Value.Contains(h.Key)).ToList();
                // Categories with no matching header are left out entirely rather than shown
                // empty.
                if (filteredHeaders.Any())
                {
                    // Removing the claimed items is what leaves only uncategorized headers for the
                    // Other check below.
                    headers.RemoveAll(h => filteredHeaders.Contains(h));
                    viewCategories.Add(new HttpHeaderCategory
                    {
                        Name = pair.Key,
                        Headers = filteredHeaders.ToList(),
                    });
                }
            }

            // Other appears only when something is left; an empty input list returns an empty
            // sequence.
            if (headers.Any())
            {
                viewCategories.Add(new HttpHeaderCategory
                {
                    Name = "Other",
                    Headers = headers,
                });
            }

            return viewCategories;
        }
    }
}
