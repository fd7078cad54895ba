/*
 * Checks how HttpHeaderCategorizer groups request headers into named categories.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Diagnostics.Models;
using DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.Http;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Tests
{
    public class HttpHeaderCategorizerTests
    {
        /// <summary>
        /// Each header's value is its key plus "-value", so every header has a value, though only
        /// keys are asserted.
        /// </summary>
        private static HttpHeaderItem Header(string key) => new HttpHeaderItem { Key = key, Value = key + "-value" };

        /// <summary>
        /// Categories come in the categorizer's order, empty ones are left out, and headers it
        /// does not know (matched case-sensitively) go to "Other".
        /// </summary>
        [Fact]
        public void HeadersAreGroupedByCategoryWithTheRestUnderOther()
        {
            var headers = new List<HttpHeaderItem>
            {
                Header("User-Agent"), Header("X-Custom"), Header("Accept"), Header("Cache-Control"),
                Header("Host"), Header("content-type"), Header("Cookie"),
            };

            // ToList so the categories can be indexed below.
            var categories = new HttpHeaderCategorizer().SortToCategories(headers).ToList();

            // The input order is scrambled, yet the result follows the categorizer's order. Accept
            // goes to Content Negotiation, Cookie to Cookies, User-Agent and Host to Request
            // Context, and Cache-Control to Caching; no other categories are listed.
            Assert.Equal(new[] { "Content Negotiation", "Cookies", "Request Context", "Caching", "Other" }, categories.Select(c => c.Name));
            // Within a category, headers keep their input order: User-Agent came before Host.
            Assert.Equal(new[] { "User-Agent", "Host" }, categories[2].Headers.Select(h => h.Key));
            // "content-type" is lowercase, so it does not match and joins X-Custom under "Other",
            // in input order.
            Assert.Equal(new[] { "X-Custom", "content-type" }, categories[4].Headers.Select(h => h.Key));
        }
    }
}
