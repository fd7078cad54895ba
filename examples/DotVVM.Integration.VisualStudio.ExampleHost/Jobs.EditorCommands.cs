// The host's job for an editor command by name: a button of the command table (the context menu's and the hidden
// ones) or a standard editor command, run on a view at a line and column as Visual Studio runs it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        /// <summary>
        /// An editor command on the view with the caret at a line and column: the command's group and id come from the
        /// command table by its name there, or else from Visual Studio's standard commands (e.g. F1Help, InsertSnippet); for a
        /// command no target takes, its status as the view's command chain answers it is printed. An argument
        /// goes in as Visual Studio hands a command argument over: a VARIANT holding it. The files the command writes
        /// into the extension's debug dump folder are printed after it.
        /// </summary>
        public IList<string> RunEditorCommand(OpenDocument document, int line, int column, string name, string argument = null)
        {
            var commandId = ReadCommandTable().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)).Id;
            if (commandId == null && Enum.TryParse(name, true, out Microsoft.VisualStudio.VSConstants.VSStd97CmdID standard))
                commandId = new System.ComponentModel.Design.CommandID(typeof(Microsoft.VisualStudio.VSConstants.VSStd97CmdID).GUID, (int)standard);
            if (commandId == null && Enum.TryParse(name, true, out Microsoft.VisualStudio.VSConstants.VSStd2KCmdID editor))
                commandId = new System.ComponentModel.Design.CommandID(Microsoft.VisualStudio.VSConstants.VSStd2K, (int)editor);
            if (commandId == null)
                return new[] { $"No command {name} in the command table or among the standard commands." };

            document.TextView.Caret.MoveTo(document.GetPoint(line, column));
            var dumps = host.Get<IEnvironmentConfigurationProvider>().GetConfiguration().GetPaths().DebugDumpPath;
            var before = Directory.Exists(dumps) ? Directory.GetFiles(dumps) : new string[0];
            var variant = IntPtr.Zero;
            try
            {
                if (argument != null)
                {
                    // Large enough for a VARIANT on 32 and 64 bits.
                    variant = Marshal.AllocCoTaskMem(24);
                    Marshal.GetNativeVariantForObject(argument, variant);
                }
                var result = EditorCommand(document, commandId.Guid, (uint)commandId.ID, variant);
                if (result == "not handled")
                    result = ((HostVsTextView)host.Get<EditorAdapters>().GetViewAdapter(document.TextView)).QueryStatus(commandId.Guid, (uint)commandId.ID) + ", " + result;
                var lines = new List<string> { $"{name} ({commandId.Guid}:{commandId.ID}): {result}" };
                if (Directory.Exists(dumps))
                    lines.AddRange(Directory.GetFiles(dumps).Except(before).OrderBy(f => f, StringComparer.Ordinal).Select(f => "wrote " + f));
                return lines;
            }
            finally
            {
                if (variant != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(variant);
            }
        }
    }
}
