using System;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    public class ToastAction
    {
        public ToastAction(string description, Guid commandSet, uint commandId, bool closeOnInvoke)
        {
            Description = description;
            CommandSet = commandSet;
            CommandId = commandId;
            CloseOnInvoke = closeOnInvoke;
        }

        // the description must be named "InternalDescription", otherwise the button is not shown in the toast
        [JsonProperty("InternalDescription")]
        public string Description { get; }
        /// <summary>
        /// Set and Id are the serialised names for the command group and command number in the
        /// allowed-command list.
        /// </summary>
        [JsonProperty("Set")]
        public Guid CommandSet { get; }
        [JsonProperty("Id")]
        public uint CommandId { get; }
        /// <summary>
        /// Not serialised, so it never appears in the allowed-command list. It is passed separately
        /// when the action is set on the builder.
        /// </summary>
        [JsonIgnore]
        public bool CloseOnInvoke { get; }
    }
}
