/*
 * Shows Visual Studio toast notifications with up to two command buttons by reaching internal
 * shell types through reflection. SetToastActions stores the actions. ShowAsync then builds
 * settings that list those actions as allowed commands, creates the internal configuration builder
 * from those settings, registers each action at its index, builds the configuration and hands it
 * to the internal toast service. The settings JSON is built from the stored action list, so
 * SetToastActions must run before ShowAsync for its buttons to appear. Small private wrappers
 * carry the reflected objects between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ProjectSystem.NotificationService;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.VisualStudio.Shell;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    public class ToastNotificationBuilder : IToastNotificationBuilder
    {
        /// <summary>
        /// The internal toast service, builder and settings types are looked up by name in the
        /// internal shell UI assembly once, when the class is first used.
        /// </summary>
        private static readonly Type toastType = ReflectionHelper.EnsureType("Microsoft.VisualStudio.Shell.Internal.ToastNotifications.SVsToastService", "Microsoft.VisualStudio.Shell.UI.Internal");
        private static readonly Type configBuilderType = ReflectionHelper.EnsureType("Microsoft.VisualStudio.Services.ToastNotifications.Service.ToastConfigurationBuilder", "Microsoft.VisualStudio.Shell.UI.Internal");
        private static readonly Type settingsType = ReflectionHelper.EnsureType("Microsoft.VisualStudio.Services.ToastNotifications.Settings.ServiceSettings", "Microsoft.VisualStudio.Shell.UI.Internal");

        /// <summary>
        /// Fixed source id, used both as the key in the settings Sources map and as the source
        /// passed to the builder.
        /// </summary>
        private static readonly Guid KnownSourceGuid = new Guid("4EE3D4B8-1B4A-4528-891C-6C4D3765E447");

        private static readonly string ConfigName = "Dotvvm Toast Source Configuration";

        /// <summary>
        /// Starts empty, so ShowAsync without a prior SetToastActions produces no buttons and an
        /// empty allowed-command list.
        /// </summary>
        private List<ToastAction> toastActions = new List<ToastAction>();

        public void SetToastActions(ToastAction primary, ToastAction secondary = null)
        {
            // Null entries are dropped, so SetToastActions(a, null) stores just [a] and a becomes
            // button index 0; each call replaces the previous list.
            toastActions = new List<ToastAction>()
            {
                primary,
                secondary
            }.Where(a => a != null).ToList();
        }

        public async Task ShowAsync(string detail, string title = null, object context = null, params string[] actionArguments)
        {

            var builder = GetConfigurationBuilder(KnownSourceGuid, ConfigName);
            for (uint i = 0; i < toastActions.Count; i++)
            {
                var action = toastActions[(int)i];
                // Each action goes to the button slot matching its list position. SetAction
                // returns a new wrapper, so builder is reassigned on every pass, and the uint
                // command id is passed on as an int.
                builder = builder.SetAction(i, action.Description, (Guid)action.CommandSet, (int)action.CommandId, action.CloseOnInvoke);
            }
            var configuration = builder.Build();

            await ShowToastAsync(configuration, detail, title, context, actionArguments);
        }

        // source is the entity you add your toast notification (rpbably your package/extension)
        private ToastConfigurationBuilder GetConfigurationBuilder(Guid sourceId, string configurationName)
        {
            // The settings list the stored actions as AllowedVsCommands for this source, with the
            // VsCommandAction capability enabled. The actions are serialized with ToastAction's
            // JSON names (InternalDescription, Set, Id), and CloseOnInvoke and Url are left out.
            var settings = CreateSettingsThatAllowCustomCommands(sourceId);

            // Takes the first constructor the reflected builder type reports, public or not. It
            // calls that constructor with the settings, the source id, the configuration name and
            // a null fourth argument.
            return new ToastConfigurationBuilder(configBuilderType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).FirstOrDefault().Invoke(new object[] { settings, sourceId, configurationName, null }));
        }

        //this could have been done with property on ToastAction but ServiceSettings accepts strings so this is the easies way
        private object CreateSettingsThatAllowCustomCommands(Guid sourceId)
        {
            // deserialize a default settings with required json properties
            return JsonConvert.DeserializeObject(
                @"{
                  ""Sources"": {""" + sourceId.ToString() + @""": 
                    {
                      ""SourceId"": """ + sourceId.ToString() + @""",
                      ""Name"": ""Dotvvm Source"",
                      ""Capabilities"": ""Default, Informational, VsCommandAction, Sticky"",
                      ""AllowedVsCommands"": " + JsonConvert.SerializeObject(toastActions) + @"
                    }
                  }
                }", settingsType);
        }

        /// <summary>
        /// Thin wrapper over the reflected builder object; Build and SetAction are forwarded by
        /// method name through ReflectionHelper.
        /// </summary>
        private class ToastConfigurationBuilder
        {
            private readonly object builderObject;

            public ToastConfigurationBuilder(object builderObject)
            {
                this.builderObject = builderObject;
            }

            public ToastConfiguration Build() => new ToastConfiguration(ReflectionHelper.InvokeMethod(builderObject, nameof(Build)));

            public ToastConfigurationBuilder SetAction(uint index, string text, Guid commandSet, int commandId, bool shouldCloseOnInvoke = true) => new ToastConfigurationBuilder(ReflectionHelper.InvokeOverloadedMethod(builderObject, nameof(SetAction), index, text, commandSet, commandId, shouldCloseOnInvoke));
        }

        /// <summary>
        /// Holds the reflected configuration object until ShowToastAsync passes it to the toast
        /// service.
        /// </summary>
        private class ToastConfiguration
        {
            public ToastConfiguration(object confuiguration) => Object = confuiguration;

            public object Object { get; }
        }

        private async Task<Toast> ShowToastAsync(ToastConfiguration toastConfiguration, string detail, string title = null, object context = null, params string[] actionArguments)
        {
            // A null context becomes an empty string dictionary before it reaches ShowToast.
            context = context ?? new Dictionary<string, string>();

            // Resolves the internal toast service asynchronously and invokes its ShowToast method
            // with the built configuration. The returned object is wrapped, and ShowAsync discards
            // it.
            var toast = new Toast(ReflectionHelper.InvokeMethod(await AsyncServiceProvider.GlobalProvider.GetServiceAsync(toastType), "ShowToast", toastConfiguration.Object, detail, title, context, actionArguments));
            return toast;
        }

        private class Toast
        {
            public Toast(object toast) => Object = toast;

            public object Object { get; }
        }
    }
}
