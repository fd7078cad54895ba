/*
 * Describes a notification button as a command to run, identified by command-set GUID and command
 * id. Only the description, set and id are serialized, under short JSON names.
 */
using System;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    public class ToastAction
    {
        public ToastAction(String description, Guid commandSet, uint commandId, bool closeOnInvoke)
        {
            Description = description;
            CommandSet = commandSet;
            CommandId = commandId;
            CloseOnInvoke = closeOnInvoke;
        }
        [JsonProperty("InternalDescription")]
        public String Description { get; }
        [JsonProperty("Set")]
        public Guid CommandSet { get; }
        [JsonProperty("Id")]
        public uint CommandId { get; }
        /// <summary>
        /// Kept in memory only; excluded from the JSON form.
        /// </summary>
        [JsonIgnore]
        public Boolean CloseOnInvoke { get; }
    }
    public class OpenBrowserToastAction : ToastAction
    {
        /// <summary>
        /// Always targets command 34 in the context-menu command set; the URL itself is not
        /// serialized.
        /// </summary>
        public OpenBrowserToastAction(String description, String url, Boolean closeOnInvoke) : base(description, PackageGuids.ContextMenuButtonsGuid, 34u, closeOnInvoke)
        {
            Url = url;
        }

        [JsonIgnore]
        public string Url { get; }
    }
}
