// Stand-in for DotVVM.Framework, written from this project's calls only.
// The report's data as the diagnostics tool window reads it (001 DiagnosticsRequestViewModel); the names follow the
// window's own view models (HttpRequestViewModel, HttpResponseViewModel) and its tab captions (Texts.ToolWindow_Category_*).
using System.Collections.Generic;

namespace DotVVM.Framework.Diagnostics.Models
{
    public partial class DiagnosticsInformation
    {
        public string Url { get; set; }

        public RequestType RequestType { get; set; }

        public List<HttpHeaderItem> RequestHeaders { get; set; }

        /// <summary>The view-model JSON sent with the request (none for a plain GET).</summary>
        public string RequestViewModelJson { get; set; }

        public int Status { get; set; }

        public List<HttpHeaderItem> ResponseHeaders { get; set; }

        public string ResponseViewModelJson { get; set; }

        /// <summary>Text of the exception the request ended with, if any.</summary>
        public string Exception { get; set; }

        /// <summary>Response size in bytes.</summary>
        public long Size { get; set; }

        /// <summary>Time the request took, in milliseconds.</summary>
        public int Duration { get; set; }
    }

    public partial class HttpHeaderItem
    {
        public string Value { get; set; }
    }
}
