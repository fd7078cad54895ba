/*
 * Contract for per-dialog values keyed by Guid, read and written either as raw strings or as typed
 * values.
 */
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.Common.Helpers
{
    public interface IDialogsHelper
    {
        Dictionary<Guid, string> Dialogs { get; set; }

        string GetDialogValue(Guid guid);

        T GetDialogValue<T>(Guid guid);

        void UpdateDialogValue(Guid guid, string value);

        void UpdateDialogValue<T>(Guid guid, T value);

        void RemoveValue(Guid projectInfoManageDotvvm);
    }
}
