// Stand-in for DotVVM.Framework, written from this project's calls only.

namespace DotVVM.Framework.Diagnostics.Models
{
    /// <summary>One diagnostics document received from the web application (deserialized from JSON, passed on as is).</summary>
    public partial class DiagnosticsInformation
    {
    }

    /// <summary>One HTTP header of a diagnosed request or response.</summary>
    public partial class HttpHeaderItem
    {
        public string Key { get; set; }
    }

    /// <summary>Kind of the diagnosed request.</summary>
    public enum RequestType
    {
    }
}
