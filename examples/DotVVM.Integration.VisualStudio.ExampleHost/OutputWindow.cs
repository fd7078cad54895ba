// Stand-in for the shell's Output window as the package reaches it through DTE.ToolWindows: named panes that keep the
// text written to them, and the active pane. Members the package does not call throw NotSupportedException.
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>The shell's tool windows (DTE2.ToolWindows): only the Output window.</summary>
    public sealed class HostToolWindows : EnvDTE80.ToolWindows
    {
        /// <summary>
        /// Keeps the window it is given. HostDte.ToolWindows builds a new HostToolWindows on every
        /// read but always passes the DTE's one HostOutputWindow, so panes added through one read
        /// are still there at the next.
        /// </summary>
        public HostToolWindows(HostOutputWindow outputWindow) { OutputWindow = outputWindow; }

        /// <summary>
        /// Returns that same HostOutputWindow typed as EnvDTE.OutputWindow, so a caller can cast it
        /// back to reach Panes or LinesOf.
        /// </summary>
        public EnvDTE.OutputWindow OutputWindow { get; }

        /// <summary>
        /// These explicit implementations are not visible on HostToolWindows itself. Only code
        /// holding an EnvDTE80.ToolWindows reference reaches them, and each one throws instead of
        /// returning null.
        /// </summary>
        global::EnvDTE.DTE global::EnvDTE80.ToolWindows.DTE { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.ToolBox global::EnvDTE80.ToolWindows.ToolBox { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.CommandWindow global::EnvDTE80.ToolWindows.CommandWindow { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.UIHierarchy global::EnvDTE80.ToolWindows.SolutionExplorer { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.TaskList global::EnvDTE80.ToolWindows.TaskList { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE80.ErrorList global::EnvDTE80.ToolWindows.ErrorList { get => throw new global::System.NotSupportedException(); }
        global::System.Object global::EnvDTE80.ToolWindows.GetToolWindow(global::System.String @Name) { throw new global::System.NotSupportedException(); }
    }

    /// <summary>The Output window: its panes and the one shown.</summary>
    public sealed class HostOutputWindow : EnvDTE.OutputWindow, EnvDTE.OutputWindowPanes
    {
        /// <summary>
        /// Panes stay in the order they were added. Item with an integer reads this list 1-based,
        /// while Item with a string and LinesOf take the first pane of a matching name. A second
        /// pane added under the same name can therefore be reached only by number or through this
        /// list.
        /// </summary>
        public List<HostOutputWindowPane> Panes { get; } = new List<HostOutputWindowPane>();

        /// <summary>
        /// Null until some pane's Activate sets it. Add does not activate the pane it creates, and
        /// activating another pane simply replaces the value.
        /// </summary>
        public EnvDTE.OutputWindowPane ActivePane { get; set; }
        /// <summary>
        /// The window is also its own pane collection, so OutputWindowPanes, a pane's Collection
        /// and the collection's Parent all lead back to this one object.
        /// </summary>
        public EnvDTE.OutputWindowPanes OutputWindowPanes => this;
        public int Count => Panes.Count;

        /// <summary>The lines written to the pane of that name (none when there is no such pane).</summary>
        public IList<string> LinesOf(string paneName)
            => Panes.FirstOrDefault(p => p.Name == paneName)?.Text.ToString().Split('\n').Where(l => l.Length > 0).ToList() ?? new List<string>();

        /// <summary>
        /// Always appends a new pane, with no check for an existing name: calling Add("Build")
        /// twice leaves two panes named Build and Count goes from 0 to 2.
        /// </summary>
        public EnvDTE.OutputWindowPane Add(string Name)
        {
            var pane = new HostOutputWindowPane(this, Name);
            Panes.Add(pane);
            return pane;
        }

        /// <summary>
        /// A string index must match a name exactly, and Enumerable.First throws
        /// InvalidOperationException when nothing matches. Any other index is unboxed as int and
        /// read 1-based: Item(1) is the first pane, while Item(0) or an index above Count throws
        /// ArgumentOutOfRangeException. A boxed long throws InvalidCastException and null throws
        /// NullReferenceException.
        /// </summary>
        public EnvDTE.OutputWindowPane Item(object index) => index is string name ? Panes.First(p => p.Name == name) : Panes[(int)index - 1];
        /// <summary>
        /// Yields the HostOutputWindowPane objects themselves, in the order they were added.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator() => Panes.GetEnumerator();

        global::EnvDTE.DTE global::EnvDTE.OutputWindow.DTE { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.Window global::EnvDTE.OutputWindow.Parent { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.DTE global::EnvDTE.OutputWindowPanes.DTE { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.OutputWindow global::EnvDTE.OutputWindowPanes.Parent => this;
    }

    /// <summary>A pane of the Output window: the text written to it.</summary>
    public sealed class HostOutputWindowPane : EnvDTE.OutputWindowPane
    {
        /// <summary>
        /// The owning window, used by Collection and Activate. The pane is already in that window's
        /// Panes when Add returns it.
        /// </summary>
        private readonly HostOutputWindow window;

        public HostOutputWindowPane(HostOutputWindow window, string name)
        {
            this.window = window;
            Name = name;
        }

        public string Name { get; }
        /// <summary>
        /// Holds everything written since the last Clear. LinesOf splits it on '\n' and drops empty
        /// pieces, so the text "a\n\nb\n" reads back as the two lines a and b. A '\r' before a '\n'
        /// stays at the end of its line.
        /// </summary>
        public System.Text.StringBuilder Text { get; } = new System.Text.StringBuilder();
        public EnvDTE.OutputWindowPanes Collection => window;

        /// <summary>
        /// Appends the text exactly as given and adds no line break, so OutputString("ab") followed
        /// by OutputString("c\n") gives the single line abc. The parameter hides the property,
        /// hence this.Text.
        /// </summary>
        public void OutputString(string Text) => this.Text.Append(Text);
        /// <summary>
        /// Makes this pane the window's ActivePane; the pane keeps its place in Panes.
        /// </summary>
        public void Activate() => window.ActivePane = this;
        /// <summary>
        /// Empties the text only. The pane keeps its place in Panes and stays active if it was.
        /// </summary>
        public void Clear() => Text.Clear();

        global::EnvDTE.DTE global::EnvDTE.OutputWindowPane.DTE { get => throw new global::System.NotSupportedException(); }
        global::System.String global::EnvDTE.OutputWindowPane.Guid { get => throw new global::System.NotSupportedException(); }
        global::EnvDTE.TextDocument global::EnvDTE.OutputWindowPane.TextDocument { get => throw new global::System.NotSupportedException(); }
        void global::EnvDTE.OutputWindowPane.ForceItemsToTaskList() { throw new global::System.NotSupportedException(); }
        void global::EnvDTE.OutputWindowPane.OutputTaskItemString(global::System.String @Text, global::EnvDTE.vsTaskPriority @Priority, global::System.String @SubCategory, global::EnvDTE.vsTaskIcon @Icon, global::System.String @FileName, global::System.Int32 @Line, global::System.String @Description, global::System.Boolean @Force) { throw new global::System.NotSupportedException(); }
    }
}
