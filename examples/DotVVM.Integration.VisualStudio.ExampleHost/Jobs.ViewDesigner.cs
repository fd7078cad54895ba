// The example host's View Designer job: the command as Visual Studio sends it from a C# view model's editor.
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        /// <summary>
        /// View Designer in a C# file: the page whose @viewModel is a class of the file opens as the active document;
        /// when several pages have one, Find Symbol Results lists them.
        /// </summary>
        public IList<string> ViewDesigner(OpenDocument document)
        {
            host.FindSymbolResults.Results.Clear();
            var lines = new List<string> { "View Designer: " + EditorCommand(document, typeof(VSConstants.VSStd97CmdID).GUID, (uint)VSConstants.VSStd97CmdID.ViewForm) };
            if (host.Dte.ActiveDocument.FullName != document.FilePath)
                lines.Add("opened " + host.Dte.ActiveDocument.FullName);
            lines.AddRange(host.FindSymbolResults.Results.Select(r => "Find Symbol Results: " + r));
            return lines;
        }
    }
}
