/*
 * Tests the extract-control and move-to-resources commands, plus the resolver for control web
 * paths. Select marks a span of the page. CommandTarget then attaches the view's command handlers
 * and checks that the command is enabled. Next, the command's service builds the dialog's view
 * model, the test fills it in as a user would, and it runs the dialog's command. The checks then
 * read the files, buffers and build output the command changed.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl;
using DotVVM.Integration.VisualStudio.ExampleHost;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.MoveToResources;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Text;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>
    /// Extract control (command 33) and Extract text to resource (command 32) from the view's command targets; where the
    /// WPF window would open, its view model is filled as a user fills it and the code behind its OK runs.
    /// </summary>
    public class ExtractTests
    {
        private const string PagePath = "Views/About.dothtml";

        [Fact]
        public void ExtractControlWritesTheControlItsCodeBehindTheTagAndTheRegistration()
        {
            var page = Host.Open(PagePath);
            // All of this runs as one job on the UI thread. CommandTarget must come before the
            // service call, because it attaches the handlers to the view that the service reads.
            var properties = Host.Run(async () =>
            {
                // <h2>New task</h2> and <dot:Literal Text="{value: _parent.NewTaskTitle}" />, inside DataContext="{value: LastTask}"
                Select(page, "<h2>", "NewTaskTitle}\" />");
                var viewModel = await Host.Get().Get<ExtractControlService>().CreateViewModelFromSelectionAsync(CommandTarget<ExtractControlCommandHandler>(page, 33).TextView);
                viewModel.Name = "NewTaskForm";
                viewModel.DirectoryPath = "Controls";
                viewModel.Prefix = "cc";
                // DialogClosed completes this source when the command finishes. WhenAny with a
                // 30-second delay returns whichever task ends first, so Assert.Same fails if only
                // the delay ended.
                var closed = new TaskCompletionSource<bool>();
                viewModel.DialogClosed += () => closed.TrySetResult(true);
                Assert.True(viewModel.CreateCommand.CanExecute(null));
                viewModel.CreateCommand.Execute(null);
                Assert.Same(closed.Task, await Task.WhenAny(closed.Task, Task.Delay(30000)));
                return viewModel.NewPropertyInfos.Select(p => p.Name).ToList();
            });

            // The selection used _parent.NewTaskTitle, and the only property the control gets is
            // DefaultViewModel.
            Assert.Equal(new[] { "DefaultViewModel" }, properties);
            var control = Path.Combine(Host.ProjectDirectory, "Controls", "NewTaskForm.dotcontrol");
            // The markup is read from the editor's buffer for the file, while the code behind is
            // read from disk.
            var markup = Host.Run(() =>
            {
                using (var editor = Host.Get().Get<IInvisibleEditorProvider>().GetEditor(control, false, false))
                    return editor.TextBuffer.CurrentSnapshot.GetText();
            });
            Assert.Contains("@baseType SampleWebApp.Controls.NewTaskForm", markup);
            Assert.Contains("<h2>New task</h2>", markup);
            var codeBehind = File.ReadAllText(Path.Combine(Host.ProjectDirectory, "Controls", "NewTaskForm.cs"));
            Assert.Contains("namespace SampleWebApp.Controls", codeBehind);
            Assert.Contains("class NewTaskForm : DotvvmMarkupControl", codeBehind);
            Assert.Contains("DotvvmProperty.Register<DefaultViewModel, NewTaskForm>(c => c.DefaultViewModel", codeBehind);
            // The selection is replaced by the new tag, with its property bound to _parent.
            Assert.Contains("<cc:NewTaskForm DefaultViewModel=\"{value: _parent}\" />", page.TextBuffer.CurrentSnapshot.GetText());
            Assert.Contains("AddMarkupControl(\"cc\", \"NewTaskForm\", \"Controls/NewTaskForm.dotcontrol\")", File.ReadAllText(Path.Combine(Host.ProjectDirectory, "DotvvmStartup.cs")));

            // The project builds, and the compiler's configuration brings the new control to the tag completion.
            var built = Host.Run(() => Host.Jobs.BuildAsync(Host.Project, page, 4, 6));
            Assert.DoesNotContain(built, l => l.StartsWith("Build error"));
            Assert.Contains("Children: cc:NewTaskForm", built);
        }

        [Fact]
        public void ExtractControlFromAParentsStartTagTakesTheParent()
        {
            var page = Host.Open(PagePath);
            var selectionStart = Host.Run(async () =>
            {
                // From inside <div DataContext="{value: LastTask}"> to inside its child <h2>.
                Select(page, "DataContext", "New");
                await Host.Get().Get<ExtractControlService>().CreateViewModelFromSelectionAsync(CommandTarget<ExtractControlCommandHandler>(page, 33).TextView);
                return page.TextView.Selection.Start.Position.Position;
            });

            // The service moves the selection start back to the "<" of the parent's start tag.
            Assert.Equal(page.TextBuffer.CurrentSnapshot.GetText().IndexOf("<div DataContext"), selectionStart);
        }

        [Fact]
        public void ExtractTextToResourceAfterAFailedCommitAddsTheEntryAndTheResourceBinding()
        {
            var page = Host.Open(PagePath);
            Host.Run(async () =>
            {
                Select(page, "Thank you", "sample.");
                var service = Host.Get().Get<MoveToResourcesService>();
                var viewModel = await service.GetFilledViewModelAsync(CommandTarget<MoveToResourcesCommandHandler>(page, 32).TextView);
                // The target file is chosen by its name among all the resource files the view
                // model lists.
                viewModel.SelectedResourceFile = viewModel.AllResourceFiles.Single(f => f.FullPath.EndsWith("Texts.resx"));
                // The dashboard's OK, as its controller makes it. A key the file has fails the commit (nobody answers the
                // question to rename it); the user corrects the key and commits again.
                var commit = new AsyncRelayCommand(Host.Get().Get<IThreadingService>(), _ => service.PerformDocumentsChangesAsync(viewModel));
                // "Title" is a key the file already has, so the first commit fails. "ThankYou" is
                // new, so the second commit succeeds.
                foreach (var key in new[] { "Title", "ThankYou" })
                {
                    viewModel.ResourceKeyName = key;
                    commit.Execute(null);
                    // Each pass waits until the command can run again, at most 100 times 100 ms,
                    // which is 10 seconds, before the next key is tried.
                    for (var i = 0; i < 100 && !commit.CanExecute(null); i++) await Task.Delay(100);
                    Assert.True(commit.CanExecute(null));
                }
                return 0;
            });

            // The selected text is replaced by a resource binding. It names the resource class by
            // its full namespace, followed by the key.
            Assert.Contains("<p>{{resource: SampleWebApp.Resources.Texts.ThankYou}}</p>", page.TextBuffer.CurrentSnapshot.GetText());
            var resx = System.Xml.Linq.XDocument.Load(Path.Combine(Host.ProjectDirectory, "Resources", "Texts.resx"));
            // The new data entry's value is exactly the selected text.
            Assert.Equal("Thank you for using the sample.", resx.Root.Elements("data").Single(d => (string)d.Attribute("name") == "ThankYou").Element("value").Value);
        }

        [Fact]
        public void ControlFolderWebPathsKeepSpacesInFolderNames()
        {
            var resolver = new FilePathResolverProvider().Create(Host.ProjectDirectory);

            // The web path is relative to the project folder, and the folder's space is kept as it
            // is.
            Assert.Equal("My Controls", resolver.GetDirectoryWebPath(Path.Combine(Host.ProjectDirectory, "My Controls", "Form.dotcontrol")));
            Assert.Equal("My Controls/Form.dotcontrol", resolver.EnsureFileWebPath(Path.Combine(Host.ProjectDirectory, "My Controls"), "Form", "dotcontrol"));
        }

        /// <summary>Selects from the start of one text to the end of another in the page, the caret at its end.</summary>
        private static void Select(OpenDocument page, string from, string to)
        {
            var text = page.TextBuffer.CurrentSnapshot.GetText();
            // The start is the first place "from" appears. The end is searched only after that
            // point, so "to" must come after "from".
            var start = text.IndexOf(from);
            var selection = new SnapshotSpan(page.TextBuffer.CurrentSnapshot, Span.FromBounds(start, text.IndexOf(to, start) + to.Length));
            page.TextView.Selection.Select(selection, false);
            // The caret is moved to the end of the selection, where it would be after a mouse
            // selection.
            page.TextView.Caret.MoveTo(selection.End);
        }

        /// <summary>The view's command target for a context-menu command, as the view creation listeners join it; it is enabled.</summary>
        private static T CommandTarget<T>(OpenDocument page, uint id) where T : BaseCommandTarget
        {
            // Each BaseHandlerProvider listener for the buffer's content type runs its
            // view-created code, which attaches its command target to the view. The adapter
            // argument is passed as null.
            foreach (var listener in Host.Get().GetForContentType<IVsTextViewCreationListener>(page.TextBuffer.ContentType).OfType<BaseHandlerProvider>())
                listener.VsTextViewCreatedCore(page.TextView, null);
            // Exactly one target of type T must be among the view's properties.
            var target = page.TextView.Properties.PropertyList.Select(p => p.Value).OfType<T>().Single();
            var group = target.CommandGroupId;
            var command = new[] { new OLECMD { cmdID = id } };
            target.QueryStatus(ref group, 1, command, System.IntPtr.Zero);
            // The status must be exactly enabled plus supported, with no other flags.
            Assert.Equal((uint)(OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED), command[0].cmdf);
            return target;
        }
    }
}
