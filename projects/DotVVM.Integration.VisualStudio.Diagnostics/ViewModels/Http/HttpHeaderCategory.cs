/*
 * One named group of HTTP header items, the unit HttpHeaderCategorizer produces for display.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.Http
{
    using System.Collections.Generic;
    using DotVVM.Framework.Diagnostics.Models;

    public class HttpHeaderCategory
    {
        public string Name { get; set; }

        public IList<HttpHeaderItem> Headers { get; set; }
    }
}
