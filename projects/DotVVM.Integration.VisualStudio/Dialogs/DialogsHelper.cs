using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
    /// <summary>
    /// Remembers values the dialogs offer again next time (last chosen file, the project the
    /// manage dialog works on), keyed by the dialog's GUID, for the lifetime of the process.
    /// Typed values are kept as JSON.
    /// </summary>
    [Export(typeof(IDialogsHelper))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DialogsHelper : IDialogsHelper
    {
        public Dictionary<Guid, string> Dialogs { get; set; } = new Dictionary<Guid, string>();

        public string GetDialogValue(Guid guid) => Dialogs.TryGetValue(guid, out var value) ? value : null;

        public T GetDialogValue<T>(Guid guid)
        {
            var value = GetDialogValue(guid);
            return value == null ? default(T) : JsonConvert.DeserializeObject<T>(value);
        }

        public void UpdateDialogValue(Guid guid, string value) => Dialogs[guid] = value;

        public void UpdateDialogValue<T>(Guid guid, T value) => Dialogs[guid] = JsonConvert.SerializeObject(value);

        public void RemoveValue(Guid guid) => Dialogs.Remove(guid);

        /// <summary>
        /// The IDE's main window, owner of the package's modal dialogs; null outside a WPF
        /// application.
        /// </summary>
        public static Window GetMainWindow() => Application.Current?.MainWindow;
    }
}
