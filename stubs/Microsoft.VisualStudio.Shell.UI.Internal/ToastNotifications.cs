// Stand-in for Visual Studio's toast service (Microsoft.VisualStudio.Shell.UI.Internal, internal to the IDE): the
// settings of a toast source, the configuration builder of a toast with its actions, and the service that shows toasts.
// The package reaches them by reflection (NotificationService/ToastNotificationBuilder.cs). A toast's action may only
// run a command the source's settings allow; the service keeps the toasts it showed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.VisualStudio.Services.ToastNotifications.Settings
{
    /// <summary>The toast sources by id, each with the commands its toasts may run.</summary>
    public class ServiceSettings
    {
        public Dictionary<Guid, SourceSettings> Sources { get; set; } = new Dictionary<Guid, SourceSettings>();
    }

    public class SourceSettings
    {
        public Guid SourceId { get; set; }
        public string Name { get; set; }
        public string Capabilities { get; set; }
        public List<AllowedVsCommand> AllowedVsCommands { get; set; } = new List<AllowedVsCommand>();
    }

    public class AllowedVsCommand
    {
        public string InternalDescription { get; set; }
        public Guid Set { get; set; }
        public int Id { get; set; }
    }
}

namespace Microsoft.VisualStudio.Services.ToastNotifications.Service
{
    using Microsoft.VisualStudio.Services.ToastNotifications.Settings;

    public class ToastConfigurationBuilder
    {
        private readonly SourceSettings source;
        private readonly SortedDictionary<uint, ToastAction> actions = new SortedDictionary<uint, ToastAction>();

        public ToastConfigurationBuilder(ServiceSettings settings, Guid sourceId, string configurationName, object reserved)
        {
            if (settings?.Sources == null || !settings.Sources.TryGetValue(sourceId, out source))
                throw new ArgumentException($"The toast source {sourceId} is not in the settings.", nameof(settings));
        }

        /// <summary>Sets the action at a position; its command must be one the source allows.</summary>
        public ToastConfigurationBuilder SetAction(uint index, string text, Guid commandSet, int commandId, bool shouldCloseOnInvoke)
        {
            if (!source.AllowedVsCommands.Any(c => c.Set == commandSet && c.Id == commandId)
                || source.Capabilities?.Split(',').Any(c => c.Trim() == "VsCommandAction") != true)
                throw new InvalidOperationException($"The toast source {source.Name} may not run the command {commandSet}:{commandId}.");
            actions[index] = new ToastAction(text, commandSet, commandId, shouldCloseOnInvoke);
            return this;
        }

        public ToastConfiguration Build() => new ToastConfiguration(source.SourceId, actions.Values.ToList());
    }

    public class ToastConfiguration
    {
        public ToastConfiguration(Guid sourceId, IReadOnlyList<ToastAction> actions) { SourceId = sourceId; Actions = actions; }

        public Guid SourceId { get; }
        public IReadOnlyList<ToastAction> Actions { get; }
    }

    public class ToastAction
    {
        public ToastAction(string text, Guid commandSet, int commandId, bool closeOnInvoke)
        {
            Text = text; CommandSet = commandSet; CommandId = commandId; CloseOnInvoke = closeOnInvoke;
        }

        public string Text { get; }
        public Guid CommandSet { get; }
        public int CommandId { get; }
        public bool CloseOnInvoke { get; }
    }
}

namespace Microsoft.VisualStudio.Shell.Internal.ToastNotifications
{
    using Microsoft.VisualStudio.Services.ToastNotifications.Service;

    /// <summary>Service id of the toast service.</summary>
    public interface SVsToastService { }

    /// <summary>A toast as it was shown: each action with the argument its command is invoked with.</summary>
    public sealed class Toast
    {
        public Toast(string title, string detail, IReadOnlyList<(ToastAction Action, string Argument)> actions)
        {
            Title = title; Detail = detail; Actions = actions;
        }

        public string Title { get; }
        public string Detail { get; }
        public IReadOnlyList<(ToastAction Action, string Argument)> Actions { get; }

        public override string ToString() => $"{Title}: {Detail}" + string.Concat(Actions.Select(a => $" [{a.Action.Text} -> {a.Argument}]"));
    }

    /// <summary>Shows toasts; those shown are kept in a list the host can read.</summary>
    public sealed class ToastService : SVsToastService
    {
        private readonly List<Toast> toasts = new List<Toast>();
        public IReadOnlyList<Toast> Toasts { get { lock (toasts) return toasts.ToArray(); } }

        /// <summary>The action arguments go to the configuration's actions in their order.</summary>
        public Toast ShowToast(ToastConfiguration configuration, string detail, string title, object context, string[] actionArguments)
        {
            var toast = new Toast(title, detail, configuration.Actions
                .Select((a, i) => (a, actionArguments != null && i < actionArguments.Length ? actionArguments[i] : null)).ToList());
            lock (toasts) toasts.Add(toast);
            return toast;
        }
    }
}
