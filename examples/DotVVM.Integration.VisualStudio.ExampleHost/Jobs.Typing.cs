// The typing job: text or keys sent to a view at a line and column the way Visual Studio sends them (to the view's
// adapter, through its command chain), then the line and the items of the open completion session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        /// <summary>The command handlers of a content type, in the order their metadata asks for.</summary>
        internal static IList<ICommandHandler> CommandHandlersOf(VisualStudioHost host, IContentType contentType)
            => Orderer.Order(host.ExportProvider.GetExports<ICommandHandler, IDictionary<string, object>>()
                    .Where(e => Strings(e.Metadata, "ContentTypes").Any(contentType.IsOfType))
                    .Select(e => new Lazy<ICommandHandler, IOrderable>(() => e.Value, new Orderable(e.Metadata))))
                .Select(e => e.Value)
                .ToList();

        /// <summary>
        /// Types at a line and column: each of <paramref name="keys"/> is a key (Enter, Tab, Ctrl+Space for Complete
        /// Word, Ctrl+J for List Members) or text typed a character at a time. Prints the lines from the given one to the
        /// caret's, then the items of the view's completion session (the selected one marked with &gt;).
        /// </summary>
        public IList<string> Type(OpenDocument document, int line, int column, IEnumerable<string> keys)
        {
            var view = document.TextView;
            view.Caret.MoveTo(document.GetPoint(line, column));
            var adapter = (HostVsTextView)host.Get<EditorAdapters>().GetViewAdapter(view);
            foreach (var key in keys)
            {
                switch (key)
                {
                    case "Enter": adapter.Exec(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.RETURN, IntPtr.Zero); break;
                    case "Tab": adapter.Exec(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.TAB, IntPtr.Zero); break;
                    case "Ctrl+Space": adapter.Exec(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.COMPLETEWORD, IntPtr.Zero); break;
                    case "Ctrl+J": adapter.Exec(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.SHOWMEMBERLIST, IntPtr.Zero); break;
                    default:
                        foreach (var c in key)
                        {
                            // The typed character travels as a VARIANT, as Visual Studio sends it.
                            var variant = Marshal.AllocCoTaskMem(32);
                            try
                            {
                                Marshal.GetNativeVariantForObject((ushort)c, variant);
                                adapter.Exec(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.TYPECHAR, variant);
                            }
                            finally
                            {
                                Marshal.FreeCoTaskMem(variant);
                            }
                        }
                        break;
                }
            }

            var snapshot = document.TextBuffer.CurrentSnapshot;
            var caretLine = view.Caret.Position.BufferPosition.GetContainingLine().LineNumber;
            var lines = Enumerable.Range(line - 1, Math.Max(caretLine - line + 2, 1))
                .Select(n => $"{n + 1}: {snapshot.GetLineFromLineNumber(n).GetText()}")
                .ToList();
            var session = host.Get<IAsyncCompletionBroker>().GetSession(view);
            if (session == null)
            {
                lines.Add("(no completion session)");
                return lines;
            }
            var items = session.GetComputedItems(CancellationToken.None);
            lines.AddRange(items.Items.Select(i => (i == items.SelectedItem ? "> " : "  ") + i.DisplayText).DefaultIfEmpty("(no items)"));
            return lines;
        }
    }
}
