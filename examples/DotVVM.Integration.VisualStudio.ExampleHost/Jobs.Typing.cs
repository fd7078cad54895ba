// The typing job: text or keys sent to a view at a line and column the way Visual Studio sends them (to the view's
// adapter, through its command chain), then the line and the items of the open completion sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        /// <summary>
        /// Runs an editor command as the editor does: the command handlers of the subject buffer's content type, ordered
        /// as their metadata asks and chained (a chained handler calls the next; a plain one passes on what it does not
        /// take), with <paramref name="last"/> (the editor's own action) at the end.
        /// </summary>
        internal static void ExecuteCommand<T>(VisualStudioHost host, T args, Action last) where T : Microsoft.VisualStudio.Text.Editor.Commanding.EditorCommandArgs
        {
            var context = new CommandExecutionContext(new HostUIContext());
            var handlers = Ordered(VisualStudioHost.ForContentType(host.ExportProvider.GetExports<ICommandHandler, IDictionary<string, object>>(), args.SubjectBuffer.ContentType)).ToList();
            var chain = last;
            for (var i = handlers.Count - 1; i >= 0; i--)
            {
                var next = chain;
                if (handlers[i] is IChainedCommandHandler<T> chained)
                    chain = () => chained.ExecuteCommand(args, next, context);
                else if (handlers[i] is ICommandHandler<T> handler)
                    chain = () => { if (!handler.ExecuteCommand(args, context)) next(); };
            }
            chain();
        }

        /// <summary>The exports in the order their metadata asks for.</summary>
        internal static IEnumerable<T> Ordered<T>(IEnumerable<Lazy<T, IDictionary<string, object>>> exports) where T : class
            => Orderer.Order(exports.Select(e => new Lazy<T, IOrderable>(() => e.Value, new Orderable(e.Metadata)))).Select(e => e.Value);

        /// <summary>
        /// Types at a line and column: each of <paramref name="keys"/> is a key (Enter, Tab, Backspace, Ctrl+Space for Complete
        /// Word, Ctrl+J for List Members) or text typed a character at a time. Prints the lines from the given one to the
        /// caret's, then the items of the view's completion session and of the selected set of each legacy session (the
        /// selected one marked with &gt;).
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
                    case "Backspace": adapter.Exec(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.BACKSPACE, IntPtr.Zero); break;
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
            var sets = host.Get<ICompletionBroker>().GetSessions(view).Select(s => s.SelectedCompletionSet).Where(s => s != null).ToList();
            if (session == null && sets.Count == 0)
                lines.Add("(no completion session)");
            if (session != null)
            {
                var items = session.GetComputedItems(CancellationToken.None);
                lines.AddRange(items.Items.Select(i => (i == items.SelectedItem ? "> " : "  ") + i.DisplayText).DefaultIfEmpty("(no items)"));
            }
            foreach (var set in sets)
                lines.AddRange(set.Completions.Select(c => (c == set.SelectionStatus?.Completion ? "> " : "  ") + c.DisplayText).DefaultIfEmpty("(no items)"));
            return lines;
        }
    }
}
