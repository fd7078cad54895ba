/*
 * A toast action that also carries a URL; the URL is JSON-ignored, so serialized action lists
 * never include it.
 */
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    public class OpenBrowserToastAction : ToastAction
    {
        public OpenBrowserToastAction(string description, string url, bool closeOnInvoke) : base(description, PackageGuids.ContextMenuButtonsGuid, 34u, closeOnInvoke) 
            => Url = url;

        [JsonIgnore]
        public string Url { get; }
    }
}
