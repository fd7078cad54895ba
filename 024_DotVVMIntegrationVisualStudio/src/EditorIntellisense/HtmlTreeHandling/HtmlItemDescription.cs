/*
 * Holds a Quick Info style item description and URL. The description is read lazily and trimmed on
 * each read, and the copying constructor defers reading the source's Description until first use.
 */
using System;
using Microsoft.Html.Editor.Schemas.Interfaces;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class HtmlItemDescription : IHtmlItemDescription
    {
        private Lazy<string> description;
        public string Description => description?.Value?.Trim();

        public string Url { get; }

        public HtmlItemDescription(IHtmlItemDescription d):this(new Lazy<string>(()=>d.Description), d.Url)
        { }

        public HtmlItemDescription()
        {

        }
        public HtmlItemDescription(Lazy<string> desc, string url)
        {
            Url = url;
            description = desc;
        }

    }
}
