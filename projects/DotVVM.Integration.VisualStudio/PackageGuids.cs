using System;

namespace DotVVM.Integration.VisualStudio
{
    /// <summary>
    /// Command group identifiers of the package's menu buttons (top menu) and of the editor
    /// context menu buttons.
    /// </summary>
    internal sealed class PackageGuids
    {
        public const string ButtonsGuidString = "4d8f2b31-6a0e-4c6b-9b1e-2f3c5d7e9a10";
        public static readonly Guid ButtonsGuid = new Guid(ButtonsGuidString);

        public const string ContextMenuButtonsGuidString = "b7c1e2d4-3f5a-4b6c-8d9e-0a1b2c3d4e5f";
        public static readonly Guid ContextMenuButtonsGuid = new Guid(ContextMenuButtonsGuidString);
    }
}
