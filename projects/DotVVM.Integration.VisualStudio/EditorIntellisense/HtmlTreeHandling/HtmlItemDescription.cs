/*
 * Holds an item's description and URL for the HTML editor. The text is produced lazily and trimmed
 * on every read.
 */
using System;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
#nullable enable
    public class HtmlItemDescription : IHtmlItemDescription
    {
        private Lazy<string?>? description;
        /// <summary>
        /// Null when no Lazy was supplied, as with the parameterless constructor, or when it yields
        /// null.
        /// </summary>
        public string? Description => description?.Value?.Trim();
        public string Url { get; }

        /// <summary>
        /// Copies another description but defers reading its Description until first use.
        /// </summary>
        public HtmlItemDescription(IHtmlItemDescription d) : this(
            new Lazy<string?>(() => d.Description), d.Url
        )
        {
        }

        public HtmlItemDescription()
        {
        }

        public HtmlItemDescription(Lazy<string?> desc, string url)
        {
            Url = url;
            description = desc;
        }
    }
#nullable restore
}
