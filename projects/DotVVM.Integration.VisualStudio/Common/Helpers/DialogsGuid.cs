using System;

namespace DotVVM.Integration.VisualStudio.Common.Helpers
{
    /// <summary>
    /// Keys of the values the dialogs remember in IDialogsHelper.
    /// </summary>
    public static class DialogsGuid
    {
        public static readonly Guid ExtractControlFilePath = new Guid("3f1d6a52-8c0b-4d7e-a6f2-91b0c4e5d301");
        public static readonly Guid ExtractResourceLastFile = new Guid("3f1d6a52-8c0b-4d7e-a6f2-91b0c4e5d302");
        public static readonly Guid ProjectInfoManageDotvvm = new Guid("3f1d6a52-8c0b-4d7e-a6f2-91b0c4e5d303");
    }
}
